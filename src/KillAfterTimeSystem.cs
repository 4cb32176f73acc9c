/*
 * Schedules KillAfterTimeJob in parallel each update with the frame's delta time. The job records
 * into a command buffer from KillablesCommandBufferSystem, and this system runs before that system
 * and before KillCleaner.
 */
using Unity.Burst;
using Unity.Entities;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateBefore(typeof(KillablesCommandBufferSystem))]
[UpdateBefore((typeof(KillCleaner)))]
public partial struct KillAfterTimeSystem : ISystem
{
    void OnUpdate(ref SystemState state)
    {
        var killablesCBSys = state.World.GetOrCreateSystemManaged<KillablesCommandBufferSystem>();

        var buffer = killablesCBSys.CreateCommandBuffer();
        var ecbParallel = buffer.AsParallelWriter();
        
        var killAfterTimeJob = new KillAfterTimeJob
        {
            ecBuffer = ecbParallel,
            deltaTime = state.WorldUnmanaged.Time.DeltaTime,
        };

        state.Dependency = killAfterTimeJob.ScheduleParallel(state.Dependency);

        // Registers the job handle so the buffer system waits for the job before playback.
        killablesCBSys.AddJobHandleForProducer(state.Dependency);
    }    
}
