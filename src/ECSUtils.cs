using System;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

public static class ECSUtils
{
    /// <summary>
    /// Searches the given EntityManager to find a singleton entity of type T. Returns false if none/more than 1 is found.
    /// </summary>
    public static bool TryFindSingleton<T>(EntityManager entityManager, out T component, out Entity entity) where T : unmanaged, IComponentData
    {
        // A NullReferenceException here is reported as a warning and a false result rather than
        // being thrown.
        try
        {
            entity = default;
            component = default;

            var entityQuery = entityManager.CreateEntityQuery(typeof(T));

            var entityCount = entityQuery.CalculateEntityCount();

            // Exactly one match is required, because GetSingletonEntity throws on zero or several.
            if (entityCount == 1)
            {
                entity = entityQuery.GetSingletonEntity();
                component = entityManager.GetComponentData<T>(entity);
                return true;
            }
            else
            {
                // The warning includes the count, which shows whether none or several were found.
                Debug.LogWarning(string.Format("Singleton of type {0} not found or multiple exist: {1}", typeof(T), entityCount));
                return false;
            }
        }
        catch (NullReferenceException e)
        {
            entity = default;
            component = default;
            Debug.LogWarning(string.Format("Could not find a singleton for {0}, because the entity manager is not valid. This causes {1}", typeof(T).ToString(), e));
            return false;
        }
    }

    /// <summary>
    /// Searches the given EntityManager to find a singleton entity of type T. Returns false if none/more than 1 is found.
    /// </summary>
    public static bool TryFindSingleton<T>(EntityManager entityManager, out T component) where T : unmanaged, IComponentData
    {
        Entity entity;
        entity = default;
        component = default;

        // The entity out value is discarded; this overload returns only the component.
        return TryFindSingleton(entityManager, out component, out entity);
    }

    /// <summary>
    /// Searches the DefaultGameObjectInjectionWorld to find a singleton entity of type T. Returns false if none/more than 1 is found.
    /// </summary>
    public static bool TryFindSingleton<T>(out T component) where T : unmanaged, IComponentData
    {
        Entity entity;
        entity = default;
        component = default;

        // Uses the default injection world, so it must run after that world exists.
        return TryFindSingleton(World.DefaultGameObjectInjectionWorld.EntityManager, out component, out entity);
    }


    /// <summary>
    /// Searches the given EntityManager to find a singleton entity of type T. Returns false if none/more than 1 is found.
    /// </summary>
    public static bool TryFindSingletonBuffer<T>(EntityManager entityManager, out DynamicBuffer<T> buffer, out Entity entity) where T : unmanaged, IBufferElementData
    {

        entity = default;
        buffer = default;
        // Unlike TryFindSingleton, this has no NullReferenceException guard, so an invalid
        // EntityManager throws here.
        var entityQuery = entityManager.CreateEntityQuery(typeof(T));

        if (entityQuery.CalculateEntityCount() == 1)
        {
            entity = entityQuery.GetSingletonEntity();
            // The returned buffer belongs to the entity; structural changes to the world
            // invalidate it.
            buffer = entityManager.GetBuffer<T>(entity);
            return true;
        }
        else
        {
            Debug.LogWarning(string.Format("Singleton of type {0} not found or multiple exist.", typeof(T)));
            return false;
        }
    }

    /// <summary>
    /// Searches the given EntityManager to find a singleton entity of type T and get it's buffer. Returns false if none/more than 1 is found.
    /// </summary>
    public static bool TryFindSingletonBuffer<T>(EntityManager entityManager, out DynamicBuffer<T> buffer) where T : unmanaged, IBufferElementData
    {
        Entity entity;
        entity = default;
        buffer = default;

        return TryFindSingletonBuffer(entityManager, out buffer, out entity);
    }

    /// <summary>
    /// Searches the DefaultGameObjectInjectionWorld to find a singleton entity of type T and get it's buffer. Returns false if none/more than 1 is found.
    /// </summary>
    public static bool TryFindSingletonBuffer<T>(out DynamicBuffer<T> buffer) where T : unmanaged, IBufferElementData
    {
        Entity entity;
        entity = default;
        buffer = default;

        return TryFindSingletonBuffer(World.DefaultGameObjectInjectionWorld.EntityManager, out buffer, out entity);
    }

    /// <summary>
    /// Searches the given EntityManager to find a singleton entity of type T.
    /// </summary>
    /// <returns>True if the entity is found, false if a new entity is created instead.</returns>
    public static bool GetOrCreateSingletonEntity<T>(EntityManager entityManager, out Entity entity) where T : unmanaged, IComponentData
    {
        // Returns false both when an entity is created and when the EntityManager is invalid. Only
        // in the second case is entity left as default.
        bool entityExists = false;
        try
        {
            entityExists = entityManager.CreateEntityQuery(typeof(T)).TryGetSingletonEntity<T>(out entity);
        }
        catch (NullReferenceException e)
        {
            entity = default;
            Debug.LogWarning(string.Format("Could not get a singleton for {0}, because the entity manager is not valid.  This causes {1}", typeof(T).ToString(), e));
            return false;
        }
        if (!entityExists)
        {
            // The created entity holds a default-valued T.
            entity = entityManager.CreateEntity(typeof(T));
        }
        return entityExists;
    }

    /// <summary>
    /// Checks if any entity with component T satisfies the condition.
    /// </summary>
    public static bool Any<T>(Func<T, Entity, EntityManager, bool> condition) where T : unmanaged, IComponentData
    {
        try
        {
            var em = World.DefaultGameObjectInjectionWorld.EntityManager;

            // The entity array is disposed on leaving the using block, including when the loop
            // returns early.
            using (var entities = em.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.TempJob))
            {
                foreach (var entity in entities)
                {
                    // Rechecked per entity because the condition may change the world during
                    // iteration.
                    if (!em.HasComponent<T>(entity))
                        continue;

                    var entityData = em.GetComponentData<T>(entity);

                    // The scan stops at the first match, so later entities are not visited.
                    if (condition.Invoke(entityData, entity, em))
                        return true;
                }
            }

            return false;
        }
        catch (NullReferenceException e)
        {
            Debug.LogWarning(string.Format("Could not find any entity for {0}, because the entity manager is not valid. This causes {1}", typeof(T).ToString(), e));
            return false;
        }


    }
}
