/*
 * Advances every bullet entity each frame in a Burst-compiled parallel job. Lifetimes count down,
 * positions move along each bullet's direction, and the spatial hash position follows them.
 * Expired bullets are tagged with a kill component rather than destroyed here. Component writes go
 * through a command buffer that the end-of-simulation system plays back.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;

[BurstCompile]
[UpdateInGroup(typeof(KillableSystemsGroup))]
public partial struct BulletSystem : ISystem
{
    EntityQuery bulletQuery;

    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        // Only entities carrying all three components are processed, matching the job's Execute
        // parameters.
        bulletQuery = SystemAPI.QueryBuilder().WithAll<BulletData, LocalTransform, HashGridEntity>().Build();
    }

    public void OnUpdate(ref SystemState state)
    {
        float deltaTime = state.WorldUnmanaged.Time.DeltaTime;

        var ecbSystem = state.World.GetOrCreateSystemManaged<EndSimulationEntityCommandBufferSystem>();
        var ecb = ecbSystem.CreateCommandBuffer();

        var ecbBuffer = ecb.AsParallelWriter();

        var moveJob = new BulletJob()
        {
            deltaTime = deltaTime,
            ecBuffer = ecbBuffer
        };
        state.Dependency = moveJob.ScheduleParallel(bulletQuery, state.Dependency);
        // Registers the job so command buffer playback waits for it to complete.
        ecbSystem.AddJobHandleForProducer(state.Dependency);
    }

    [BurstCompile]
    public partial struct BulletJob : IJobEntity
    {
        [ReadOnly] public float deltaTime;
        public EntityCommandBuffer.ParallelWriter ecBuffer;
        [BurstCompile]
        void Execute(
            [EntityIndexInQuery] int entityIndexInQuery,
            ref LocalTransform transform,
            ref BulletData data,
            ref HashGridEntity hashable,
            in Entity entity)
        {
            if (data.lifeTime <= 0)
            {
                // The entity index in the query serves as the sort key for parallel playback.
                ecBuffer.AddComponent(entityIndexInQuery, entity, new KillAbleData() { KilledEntity = EntityTypes.DEFAULT, KilledBy = EntityTypes.DEFAULT });
                return;
            }
            data.lifeTime -= deltaTime;
            // With flightSpeed 20 and deltaTime 0.02 this is 0.4, the same step applied to the
            // position below.
            data._FrameDistTraveld = data.flightSpeed * deltaTime;
            data.previousPos = transform.Position;
            ecBuffer.SetComponent(entityIndexInQuery, entity, data);

            // Explosions age and expire but keep their position.
            if (data.entityType == EntityTypes.Explosion)
            {
                return;
            }

            transform.Position += data.dir * data.flightSpeed * deltaTime;
            ecBuffer.SetComponent(entityIndexInQuery, entity, transform);
            hashable.Position = transform.Position;
            ecBuffer.SetComponent(entityIndexInQuery, entity, hashable);
        }
    }

}
