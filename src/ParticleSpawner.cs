/*
 * Turns each entity holding ParticleSpawnComponentData into a particle: a parallel job
 * instantiates the stored prefab, copies the stored transform, adds a KillAfterTimeComponent with
 * the requested lifetime and destroys the request entity. Changes are recorded in a command buffer
 * and applied at EndSimulationEntityCommandBufferSystem playback.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities.LowLevel.Unsafe;
using Unity.Transforms;
using UnityEngine;



[UpdateInGroup(typeof(KillableSystemsGroup))]
public partial struct ParticleSpawner : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        // Runs only while a ParticalSystemComponentData buffer exists, though the job reads
        // ParticleSpawnComponentData.
        state.RequireForUpdate<ParticalSystemComponentData>();
    }

    public void OnDestroy(ref SystemState state)
    {

    }
    public void OnUpdate(ref SystemState state)
    {
        EntityCommandBufferSystem ecbSys = state.World.GetOrCreateSystemManaged<EndSimulationEntityCommandBufferSystem>();
        var ecb = ecbSys.CreateCommandBuffer();
        var ecbb = ecb.AsParallelWriter();
        var job = new ParticleSpawnJob
        {

            ecBuffer = ecbb
        };
        state.Dependency = job.ScheduleParallel(state.Dependency);
        // Makes playback wait for the job.
        ecbSys.AddJobHandleForProducer(state.Dependency);
    }

    public partial struct ParticleSpawnJob:IJobEntity
    {
        public EntityCommandBuffer.ParallelWriter ecBuffer;
        /// <summary>
        /// The query index sorts commands, keeping playback order deterministic across threads.
        /// </summary>
        void Execute([EntityIndexInQuery] int entityIndexInQuery,in ParticleSpawnComponentData particleSpawn,in Entity entity)
        {
            var ent = ecBuffer.Instantiate(entityIndexInQuery, particleSpawn.prefab);

            var transform = particleSpawn.transform;
            ecBuffer.SetComponent(entityIndexInQuery,ent, transform);
            ecBuffer.AddComponent(entityIndexInQuery, ent, new KillAfterTimeComponent { lifetime = particleSpawn.lifeTime });
            // Removing the request stops it spawning again next frame.
            ecBuffer.DestroyEntity(entityIndexInQuery, entity);
        }
        
    }
}
