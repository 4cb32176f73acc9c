/*
 * Turns each SwarmSpawnerComponent entity into a batch of boid entities and then destroys the
 * spawner, so every request runs once. The prefab and settings come from a singleton
 * BoidSettingBufferElement buffer indexed by boid type. All structural changes go through a
 * temporary command buffer that is played back after the query loop.
 */
using System;
using Spaceshooter;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace Swarm
{
    [BurstCompile]
    internal partial struct SwarmSpawnerSystem : ISystem
    {
        /// <summary>
        /// Spawns each pending request once, seeded with its entity index, and removes it.
        /// </summary>
        public void OnUpdate(ref SystemState state)
        {
            // The command buffer defers instantiation and destruction, because the entity
            // structure cannot change while the query is being iterated.
            var ecBuffer = new EntityCommandBuffer(Unity.Collections.Allocator.Temp);
            foreach (var (spawner, entity) in SystemAPI.Query<RefRO<SwarmSpawnerComponent>>().WithEntityAccess())
            {
                SpawnBoidsOfSpawner((uint)entity.Index, ref state, spawner.ValueRO, ref ecBuffer);
                // The spawner is destroyed even if its boids were skipped because the settings
                // buffer was missing.
                ecBuffer.DestroyEntity(entity);
            }
            ecBuffer.Playback(state.EntityManager);
            ecBuffer.Dispose();
        }

        [BurstCompile]
        private void SpawnBoidsOfSpawner(uint spawnerIndex, ref SystemState state, in SwarmSpawnerComponent spawner, ref EntityCommandBuffer ecBuffer)
        {
            // Seeding from the entity index means the same index always gives the same layout.
            var random = Random.CreateFromIndex(spawnerIndex);
            for (uint i = 0; i < spawner.unitCount; ++i)
            {
                // IncludePrefab lets the settings buffer sit on a prefab entity. Without the
                // buffer, the method returns and no boids are spawned.
                if (!SystemAPI.QueryBuilder().WithAllRW<BoidSettingBufferElement>().WithOptions(EntityQueryOptions.IncludePrefab)
                        .Build().TryGetSingletonBuffer<BoidSettingBufferElement>(out var boidSettingsBuffer))
                {
                    return;
                }
                // boidType must be a valid index into the buffer.
                var boidData = boidSettingsBuffer[(int)spawner.boidType];
                var prefab = boidData.prefab;
                var boidSettings = boidData.boidSettings;
                var entity = ecBuffer.Instantiate(prefab);
                var randomDir = random.NextFloat3Direction();
                // The radius is raised to at least 10 and scaled by 0.1 to under 1.1. For example,
                // a radius of 5 becomes 10, so boids land 1 to under 11 units out.
                var spawnDist = math.clamp(spawner.spawnRadius, 10, float.MaxValue) * (random.NextFloat() + 0.1f);
                // Each boid is shifted back along forwardDirection by 2·i units, stretching the
                // group into a trailing column. The fourth boid (i=3) sits 6 units back if the
                // direction has unit length.
                var posDiff = -spawner.forwardDirection * i * 2;
                ecBuffer.AddComponent(entity, new LocalTransform()
                {
                    Position = spawner.spawnCenter + randomDir * spawnDist + posDiff,
                    Scale = 1,
                });
                var tagData = new CollisionTagData()
                {
                    entityType = EntityTypes.Enemy,
                    radius = 8f,
                };
                ecBuffer.AddComponent(entity, tagData);
                ecBuffer.AddComponent(entity, boidSettings.healthComponentData);
                ecBuffer.AddComponent(entity, new ResourceDropData() { drops = boidSettings.drops });
                // Repeats the spawn position and collision tag so the hash grid starts in step
                // with LocalTransform.
                ecBuffer.AddComponent(entity, new HashGridEntity()
                {
                    entityType = EntityTypes.Enemy,
                    Position = spawner.spawnCenter + randomDir * spawnDist + posDiff,
                    collisionTagData = tagData,
                }); 
                // Adds up to 0.25 of random direction to forwardDirection and renormalizes, so
                // headings vary slightly around the spawner's forward.
                var moveDir = math.normalize(spawner.forwardDirection + random.NextFloat3Direction() * 0.25f);
                ecBuffer.AddComponent(entity, new BoidComponent()
                {
                    moveDir = moveDir,
                    boidType = spawner.boidType,
                    moveSpeed = boidSettings.moveSpeed
                });
            }
        }
    }
}
