// Stand-in for the Unity engine (ECS: bakers that turn authoring GameObjects into entities): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities
{
    [Flags]
    public enum TransformUsageFlags { None = 0, Renderable = 1, Dynamic = 2 }

    public interface IBaker { }
    internal interface IBakerRun { void Run(BakeContext context, GameObject owner, object authoring); }

    public abstract class Baker<TAuthoringType> : IBaker, IBakerRun
    {
        BakeContext context;
        GameObject owner;

        public abstract void Bake(TAuthoringType authoring);

        void IBakerRun.Run(BakeContext ctx, GameObject go, object authoring)
        {
            context = ctx;
            owner = go;
            Bake((TAuthoringType)authoring);
        }

        EntityManager Em => context.World.EntityManager;
        public Entity GetEntity(TransformUsageFlags flags) => context.OwnEntity(owner, flags);
        public Entity GetEntity(GameObject authoring, TransformUsageFlags flags) => context.PrefabEntity(authoring, flags);
        public void AddComponent<T>(Entity entity, T component) where T : struct, IComponentData => Em.AddComponentData(entity, component);
        public void AddComponent<T>(T component) where T : struct, IComponentData => AddComponent(GetEntity(TransformUsageFlags.None), component);
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData => Em.AddBuffer<T>(entity);
    }

    internal sealed class BakeContext
    {
        public readonly World World;
        readonly Dictionary<GameObject, Entity> primary = new(), prefabs = new();
        readonly HashSet<GameObject> bakingAsPrefab = new();
        static readonly Dictionary<Type, Type[]> bakerTypes = new();

        public BakeContext(World world) { World = world; }
        EntityManager Em => World.EntityManager;

        Entity NewBakedEntity()
        {
            var e = Em.CreateEntity();
            Em.AddComponent<BakedSceneTag>(e);
            return e;
        }

        void ApplyTransform(Entity e, GameObject go, TransformUsageFlags flags)
        {
            if (flags == TransformUsageFlags.None || Em.HasComponent<LocalTransform>(e)) return;
            var t = go.transform;
            Em.AddComponentData(e, new LocalTransform { Position = t.position, Rotation = t.rotation, Scale = t.localScale.x });
        }

        // The entity a baker's own GameObject maps to: its prefab entity while baking a prefab, else its primary entity.
        public Entity OwnEntity(GameObject go, TransformUsageFlags flags)
        {
            Entity e;
            if (bakingAsPrefab.Contains(go)) e = prefabs[go];
            else if (!primary.TryGetValue(go, out e)) primary[go] = e = NewBakedEntity();
            ApplyTransform(e, go, flags);
            return e;
        }

        public Entity PrefabEntity(GameObject go, TransformUsageFlags flags)
        {
            if (go == null) return Entity.Null;
            if (!prefabs.TryGetValue(go, out var e))
            {
                prefabs[go] = e = NewBakedEntity();
                Em.AddComponent<Prefab>(e);
                ApplyTransform(e, go, flags);
                bakingAsPrefab.Add(go);
                try { RunBakers(go); }
                finally { bakingAsPrefab.Remove(go); }
            }
            else ApplyTransform(e, go, flags);
            return e;
        }

        /// <summary>
        /// Bakers are found only among the nested types of the authoring class and its base
        /// classes, in name order, whereas Unity collects Baker classes declared anywhere in the
        /// loaded assemblies.
        /// </summary>
        static Type[] BakersOf(Type authoring)
        {
            lock (bakerTypes)
            {
                if (bakerTypes.TryGetValue(authoring, out var found)) return found;
                var list = new List<Type>();
                for (var t = authoring; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    foreach (var n in t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic).OrderBy(n => n.FullName, StringComparer.Ordinal))
                    {
                        if (n.IsAbstract || n.ContainsGenericParameters) continue;
                        for (var b = n.BaseType; b != null; b = b.BaseType)
                            if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Baker<>))
                            {
                                if (b.GetGenericArguments()[0].IsAssignableFrom(authoring)) list.Add(n);
                                break;
                            }
                    }
                return bakerTypes[authoring] = list.ToArray();
            }
        }

        public void RunBakers(GameObject go)
        {
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                foreach (var bt in BakersOf(mb.GetType()))
                {
                    try { ((IBakerRun)Activator.CreateInstance(bt, nonPublic: true)).Run(this, go, mb); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                }
            }
        }
    }

    // Host hook: bakes scene authoring objects into the world, as opening a subscene would.
    public static class Baking
    {
        public static void Bake(World world, params GameObject[] authoringObjects)
        {
            if (world == null) throw new ArgumentNullException(nameof(world));
            // Entities are created directly in the given world, without the separate conversion
            // world that Unity's baking uses.
            var ctx = new BakeContext(world);
            if (authoringObjects == null) return;
            foreach (var go in authoringObjects)
                if (go != null) ctx.RunBakers(go);
        }
    }
}
