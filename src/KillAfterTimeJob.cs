/*
 * Counts each entity's lifetime down by the frame delta. At zero or below it queues a kill marker
 * and drops the countdown through the parallel command buffer.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Jobs;

//kills an entity after its lifetime is over.
partial struct KillAfterTimeJob : IJobEntity
{
    public EntityCommandBuffer.ParallelWriter ecBuffer;
    public float deltaTime;

    void Execute([EntityIndexInQuery] int entityIndexInQuery, ref KillAfterTimeComponent data, in Entity entity)
    {
        // Lifetime is tested before it is subtracted, so an entity that reaches zero this frame is
        // only killed on the following run.
        if(data.lifetime <= 0)
        {
            ecBuffer.AddComponent(entityIndexInQuery, entity, new KillAbleData{KilledEntity = EntityTypes.DEFAULT, KilledBy = EntityTypes.DEFAULT});
            ecBuffer.RemoveComponent<KillAfterTimeComponent>(entityIndexInQuery, entity);
            return;
        }

        data.lifetime -= deltaTime;

        ecBuffer.SetComponent(entityIndexInQuery, entity, data);
    }
}
