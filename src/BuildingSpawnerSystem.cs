/*
 * Places a building when the interaction bridge asks for one. It skips the frame if there is no
 * request or the target mounting point is already filled. Otherwise it instantiates the baked
 * prefab for the requested type as a child of the asteroid and sets it to the mounting point's
 * position, rotation and scale. It gives the building the asteroid's gathering rate and resource
 * type and queues the building cost on the pending-transactions entity. Last, it clears the
 * request and marks the point filled. All changes go through a temporary command buffer that is
 * played back at the end of the update.
 */
using Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

partial struct BuildingSpawnerSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<AsteroidInteractionBridge>();
    }
    public void OnUpdate(ref SystemState state)
    {
        EntityQuery playerQuery = SystemAPI.QueryBuilder().WithAll<AsteroidInteractionBridge>().WithOptions(EntityQueryOptions.IncludeSystems).Build();
        var interactionInfo = playerQuery.GetSingleton<AsteroidInteractionBridge>();
        var interactionInfoEntity = playerQuery.GetSingletonEntity();
        if (!interactionInfo.spawnInfo.SpawnBuilding)
            return;
        
        // This returns before SpawnBuilding is cleared, so the request stays set on the bridge.
        if (interactionInfo.spawnInfo.mountingPointData.filled)
            return;

        var ecb = new EntityCommandBuffer(Allocator.Temp);
        
        // spawnInfo is a struct copy, so changes to it reach the world only through the writes
        // further down.
        var spawnInfo = interactionInfo.spawnInfo;
        spawnInfo.SpawnBuilding = false;
        
        if(!SystemAPI.TryGetSingletonBuffer<BuildingPrefabComponentData>(out var buildingPrefabs))
            return;
        // Types are 1-based here: BuildingType 1 reads buffer entry 0.
        var prefab = buildingPrefabs[(int)spawnInfo.BuildingType - 1]; 
        var instance = ecb.Instantiate(prefab.Prefab);
        ecb.AddComponent(instance, new Parent { Value = spawnInfo.Asteroid });
        // LocalToWorld is added so the transform systems can compute the child's world matrix from
        // its Parent.
        ecb.AddComponent<LocalToWorld>(instance);
        ecb.SetComponent(instance, new LocalTransform
        {
            Position = spawnInfo.mountingPointData.MountingPosition,
            Rotation = spawnInfo.mountingPointData.MountingPointRotation,
            Scale = spawnInfo.mountingPointData.MountingPointScaling
        });
        // This reads straight from the world, not the buffer, so the asteroid entity must already
        // have AsteroidComponentData.
        var asteroidComp = SystemAPI.GetComponent<AsteroidComponentData>(spawnInfo.Asteroid);
        ecb.AddComponent(instance, new BuildingComponentData()
        {
            buildingType = spawnInfo.BuildingType,
            buildingClassType = spawnInfo.buildingClassType,
            asteroidComponentData = new AsteroidComponentData()
            {
                GatheringRate = asteroidComp.GatheringRate,
                ResType = asteroidComp.ResType
            }
        });

        var managerQuery = SystemAPI.QueryBuilder().WithAll<PendingTransactionsHolderTag>().WithOptions(EntityQueryOptions.IncludeSystems).Build();
        var managerInfoEntity = managerQuery.GetSingletonEntity();
        // The cost comes from the baked blob of the chosen prefab entry and is recorded into the
        // same command buffer.
        ResourceManagerUtils.GenerateCost(ref ecb, managerInfoEntity, ref prefab.costs.Value.resources);
        
        spawnInfo.mountingPointData.filled = true;
        interactionInfo.spawnInfo = spawnInfo;
        
        ecb.SetComponent(interactionInfoEntity, interactionInfo);
        // This stores the filled flag on the asteroid's mounting-point component, so later
        // requests for this point return early.
        ecb.SetComponent(spawnInfo.Asteroid, spawnInfo.mountingPointData);
        ecb.Playback(state.EntityManager);
        ecb.Dispose();
    }
    public void OnDestroy(ref SystemState state)
    {
    }
}
