/*
 * Each frame, counts the entities that have both BoidComponent and LocalTransform and stores that
 * number in the BoidInfo singleton. It does nothing while no BoidInfo exists.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Transforms;
using Unity.Collections;
using Swarm;

[BurstCompile]
public partial struct InfoSystem : ISystem
{
    EntityQuery boidQuery;

    [BurstCompile]
    void OnCreate(ref SystemState state)
    {
        boidQuery = SystemAPI.QueryBuilder().WithAll<BoidComponent, LocalTransform>().Build();
    }

    [BurstCompile]
    void OnUpdate(ref SystemState state)
    {
        if (!SystemAPI.TryGetSingleton(out BoidInfo boidInfo))
            return;
        Entity boidInfoEntity = SystemAPI.GetSingletonEntity<BoidInfo>();
        // The query is built once in OnCreate and counted fresh each update, so the stored value
        // is always this frame's count.
        boidInfo.currentBoidCount = (uint)boidQuery.CalculateEntityCount();
        state.EntityManager.SetComponentData(boidInfoEntity, boidInfo);
    }
}
