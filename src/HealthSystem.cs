/*
 * Schedules DamageTakenJob each update with a parallel command buffer from
 * HealthCommandBufferSystem. Registering the job handle with that system makes it wait for the job
 * before playing back the recorded commands.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;

[BurstCompile]
[UpdateAfter(typeof(Collision.CollisionSystem))]
internal partial struct HealthSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
    }

    public void OnUpdate(ref SystemState state)
    {
        var ECBSystem = state.World.GetOrCreateSystemManaged<HealthCommandBufferSystem>();
        var ecbuffer = ECBSystem.CreateCommandBuffer().AsParallelWriter();
        DamageTakenJob damageTakenJob = new DamageTakenJob
        {
            ecBuffer = ecbuffer,
        };
        state.Dependency = damageTakenJob.ScheduleParallelByRef(state.Dependency);
        ECBSystem.AddJobHandleForProducer(state.Dependency);
    }

    [BurstCompile]
    public void OnDestroy(ref SystemState state)
    {
    }
}
