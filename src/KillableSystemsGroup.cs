/*
 * Declares a system group and a command buffer system for killable entities, plus KillCleaner,
 * which updates before that group. On each update, KillCleaner gathers the pending-transactions
 * holder, the particle buffer, the game stats entity and value, and the audio clip buffer. It
 * passes them, with bullet and resource-drop lookups, to CleanUpJob, then plays back the job's
 * command buffer on the main thread.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine.Scripting;

public class KillableSystemsGroup : ComponentSystemGroup
{
    [Preserve]
    public KillableSystemsGroup() { }
}

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateBefore(typeof(KillCleaner))]
public class KillablesCommandBufferSystem: EntityCommandBufferSystem
{
    [Preserve]
    public KillablesCommandBufferSystem() { }
}

[UpdateBefore(typeof(KillableSystemsGroup))]
[BurstCompile]
partial struct KillCleaner: ISystem
{

    public void OnCreate(ref SystemState state)
    {
        // Without a holder entity the system does not update, so GetSingletonEntity below always
        // finds one.
        state.RequireForUpdate<Resources.PendingTransactionsHolderTag>();
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {

        var resourceBufferHolder = SystemAPI.GetSingletonEntity<Resources.PendingTransactionsHolderTag>();

        // Each early return skips the whole update when a singleton is missing, and no job is
        // scheduled.
        if (!SystemAPI.TryGetSingletonBuffer<ParticalSystemComponentData>(out var particlePrefab, false))
            return;

        if (!SystemAPI.TryGetSingletonEntity<GameStats>(out var killCountBridgeEntity))
            return;         

        if (!SystemAPI.TryGetSingleton<GameStats>(out var killCountBridgeComponent))
            return;

        if (!SystemAPI.TryGetSingletonBuffer<AudioAuthoring.AudioClipElement>(out var AudioClips, false))
            return;
        var ecEcBuffer = new EntityCommandBuffer(Unity.Collections.Allocator.TempJob);

        CleanUpJob cleanupJob = new CleanUpJob
        {
            ecBuffer = ecEcBuffer,
            resourceBufferHolder = resourceBufferHolder,
            bulletData = state.GetComponentLookup<BulletData>(true),
            resourceComponentLookup = state.GetComponentLookup<ResourceDropData>(true),
            particlePrefab = particlePrefab,
            entityManager = state.EntityManager,
            AudioClips = AudioClips,
            killCountBridgeComponent = killCountBridgeComponent,
            killCountBridgeEntity = killCountBridgeEntity
        };


        state.Dependency = cleanupJob.Schedule(state.Dependency);
        // Completing at once is needed because the command buffer is played back in this same
        // update.
        state.Dependency.Complete();
        ecEcBuffer.Playback(state.EntityManager);
        // The buffer uses TempJob memory and is released here on every update that reaches
        // scheduling.
        ecEcBuffer.Dispose();
    }
}
