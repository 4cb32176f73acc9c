/*
 * Turns a turret placement request into a spawned entity on the main thread. Each update it reads
 * the TurretPlacementData singleton and acts only when spawn is set. It checks the ResourceBank
 * against the selected turret's costs, builds the turret through a temporary command buffer and
 * queues the cost as a pending transaction. It then updates game statistics and clears the flag,
 * so each request is handled once.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using static Unity.Entities.SystemAPI;
using Resources;

[UpdateAfter(typeof(KillCleaner))]
[UpdateBefore(typeof(Resources.ResourceCommandBufferSystem))]
public partial class TurretSpawner : SystemBase
{
    protected override void OnCreate()
    {
    }

    protected override void OnStartRunning()
    {
        if (!SystemAPI.QueryBuilder().WithOptions(Unity.Entities.EntityQueryOptions.IncludeDisabledEntities).WithAll<TurretSpawnerComponent>().Build().TryGetSingletonEntity<TurretSpawnerComponent>(out var spawner))
        {
            Debug.LogWarning("Could not find a TurretSpawnerComponent");
            return;
        }
    }

    protected override void OnDestroy()
    {
    }

    /// <summary>
    /// Instantiates the prefab entity and adds the turret, collision, health and hash-grid
    /// components from the chosen settings element, with the position taken from the request.
    /// </summary>
    private void Spawn(int selectedIndex, EntityCommandBuffer ecBuffer,
        DynamicBuffer<TurretSettingsElement> tsc, TurretPlacementData tpd)
    {
        var temp = ecBuffer.Instantiate(tsc[selectedIndex].PrefabEntity);

        ecBuffer.AddComponent(temp, tsc[selectedIndex].TurretData);
        ecBuffer.SetComponent(temp, new LocalTransform
        {
            Position = tpd.Posititon,
            Rotation = quaternion.identity,
            Scale = 1f
        });

        ecBuffer.AddComponent(temp, tsc[selectedIndex].CollisionTagData);
        ecBuffer.AddComponent(temp, tsc[selectedIndex].HealthComponent);

        ecBuffer.AddComponent(temp, new HashGridEntity { entityType = EntityTypes.Turret, Position = tpd.Posititon, collisionTagData = tsc[selectedIndex].CollisionTagData });
    }

    protected override void OnUpdate()
    {
        // Completes scheduled jobs before reading and writing singletons on the main thread.
        Dependency.Complete();
        if (!SystemAPI.QueryBuilder().WithOptions(Unity.Entities.EntityQueryOptions.IncludeDisabledEntities).WithAll<TurretPlacementData>().Build().TryGetSingleton(out TurretPlacementData tpd))
            return;
        
        if (!SystemAPI.QueryBuilder().WithOptions(Unity.Entities.EntityQueryOptions.IncludeDisabledEntities).WithAll<ResourceBank>().Build().TryGetSingleton(out ResourceBank resourceBank))
            return;

        if (!tpd.spawn)
            return;

        if (!SystemAPI.QueryBuilder().WithOptions(Unity.Entities.EntityQueryOptions.IncludeDisabledEntities).WithAllRW<TurretSettingsElement>().Build().TryGetSingletonBuffer(out DynamicBuffer<TurretSettingsElement> buffer, false))
            return;

        if (buffer.Length <= 0)
            return;

        // A second cost check, since resources can change between the UI check and this update. If
        // any single resource is short, the flag is cleared so the request is dropped instead of
        // being retried every frame.
        ref var arr = ref buffer[tpd.PrefabIndex].costs.Value.resources;
        for (int i = 0; i < arr.Length; i++)
        {
            if(ResourceManagerUtils.GetResourceOfType(ref resourceBank, arr[i].type) < arr[i].ammount)
            {
                Debug.Log("Not enough money " + arr[i].type.ToString() + " " + arr[i].ammount);
                tpd.spawn = false;
                SystemAPI.QueryBuilder().WithOptions(Unity.Entities.EntityQueryOptions.IncludeDisabledEntities).WithAll<TurretPlacementData>().Build().SetSingleton(tpd);

                return;
            }
        }

        EntityCommandBuffer ecBuffer = new EntityCommandBuffer(Allocator.Temp);
        Spawn(tpd.PrefabIndex, ecBuffer, buffer, tpd);
        Entity entity = SystemAPI.QueryBuilder().WithAll<PendingTransactionsHolderTag>().Build().GetSingletonEntity();
        // Queues the cost as a transaction on the pending-transactions holder instead of deducting
        // it here. The ordering before ResourceCommandBufferSystem lets that system process it in
        // the same frame.
        ResourceManagerUtils.GenerateCost(ref ecBuffer, entity, ref buffer[tpd.PrefabIndex].costs.Value.resources);

        //gamestat playback
        if(SystemAPI.QueryBuilder().WithOptions(Unity.Entities.EntityQueryOptions.IncludeDisabledEntities).WithAll<GameStats>().Build().TryGetSingleton(out GameStats gameStat) &&
              SystemAPI.QueryBuilder().WithOptions(Unity.Entities.EntityQueryOptions.IncludeDisabledEntities).WithAll<GameStats>().Build().TryGetSingletonEntity<GameStats>(out Entity gameStatEntity))
        {
            gameStat.TurretsPlaced++;
            gameStat.TurretsAlive++;
            ecBuffer.SetComponent(gameStatEntity, gameStat);
        }
        // Plays the commands back at once, so the turret, the cost and the stats exist before the
        // flag is cleared.
        ecBuffer.Playback(EntityManager);
        ecBuffer.Dispose();

        tpd.spawn = false;

        SystemAPI.QueryBuilder().WithOptions(Unity.Entities.EntityQueryOptions.IncludeDisabledEntities).WithAll<TurretPlacementData>().Build().SetSingleton(tpd);
    }
}
