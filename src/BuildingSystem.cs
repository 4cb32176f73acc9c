/*
 * Each frame, turns every building's gathering rate into resource amounts: a parallel job appends
 * one ResourceData per building to a buffer on the single pending-transactions entity, through a
 * command buffer that ResourceCommandBufferSystem plays back later.
 */
using Resources;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;

[UpdateInGroup(typeof(KillableSystemsGroup))]
internal partial struct BuildingSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        // Skips updates until the pending-transactions holder exists, since OnUpdate fetches it as
        // a singleton.
        state.RequireForUpdate<PendingTransactionsHolderTag>();
    }

    public void OnUpdate(ref SystemState state)
    {
        WorldUnmanaged world = state.WorldUnmanaged;
        float deltaTime = world.Time.DeltaTime;

        ResourceCommandBufferSystem ecbs = state.World.GetOrCreateSystemManaged<ResourceCommandBufferSystem>();
        var ecb = ecbs.CreateCommandBuffer();
        var ecBuffer = ecb.AsParallelWriter();
        var resourceBufferHolder = SystemAPI.GetSingletonEntity<PendingTransactionsHolderTag>();

        var job = new BuildingSystemJob()
        {
            deltaTime = deltaTime,
            ecBuffer = ecBuffer,
            resourceBufferHolder = resourceBufferHolder
        };

        state.Dependency = job.ScheduleParallel(state.Dependency);
        // Registers the job so the command buffer system waits for it before playing back the
        // appended entries.
        ecbs.AddJobHandleForProducer(state.Dependency);
    }

    public void OnDestroy(ref SystemState state)
    {
        
    }

    [BurstCompile]
    public partial struct BuildingSystemJob : IJobEntity
    {
        [ReadOnly] public float deltaTime;
        public EntityCommandBuffer.ParallelWriter ecBuffer;
        public Entity resourceBufferHolder;


        [BurstCompile]
        void Execute([EntityIndexInQuery] int entityIndexInQuery, in BuildingComponentData data, in Entity entity)
        {
            var resType = data.asteroidComponentData.ResType;

            if (resType != ResourceType.VOID)
            {
                // The amount is rate times frame time, so a rate of 4 and a delta of 0.25 append 1
                // unit; the query index serves as the sort key for parallel writes.
                ecBuffer.AppendToBuffer(entityIndexInQuery, resourceBufferHolder, new ResourceData { type = resType, ammount = data.asteroidComponentData.GatheringRate * deltaTime });
            }
        }
    }
}
