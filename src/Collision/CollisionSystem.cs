using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Entities.LowLevel.Unsafe;
using Unity.Entities.UniversalDelegates;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;
namespace Collision {
    /*! @brief Collision System
    * * Note: For the Time you Can Only have 1 Collision System! As it is Currently Defined 😅
    * *       for why See Note in @ref CollisionJob
    * * The Collision System is Applied Over All Entities with a CollisionTagData Component [Struct defined in CollisionTagData]
    * * [SystemUpdate] is before CommandBufferSystem so that Changes Here Can be Affected in the same Frame
    * * 
    * * The Collision spaces are Defined as HashGrid Buckets See Hash Grid for More Info
    * * Here in Order for Collision to Check We Get the Grid Position of each colliable Entity
    * * Then check all the Hashed Buckets in the NativeParallelMultiHashmap
    * * if a potential collision exists we check the entity types
    * * if they are allowed to collide we do 2 things
    * * We Check if Either of The Entities is a Bullet, if So we Check to see if a Segment from prev to current position Collides this Frame. [SphereCast]
    * * if one is a bullet the other thing it collides with is registered as a hit one this frame! (Unless the Bullet has area damage)
    * * if the bulet Does have area damage we Make An Explosion Entity
    * *     which does radius damage to nearby enemties and then creates a cool entity effect
    * * If that Does not happen we check for any radius Entity intersctions on the nearby Entties where we can determine collision based on distance radius then register as a hit
    * * Based on Registered Hits we Publish Death or property commands to the Updated Entities via @ref CollisionJob
    */
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateBefore(typeof(KillablesCommandBufferSystem))]
    [UpdateBefore(typeof(KillCleaner))]
    [BurstCompile]
    public partial struct CollisionSystem : ISystem {
        /// <summary>
        /// Matches every entity carrying CollisionTagData. Each match runs one Execute of the
        /// collision job.
        /// </summary>
        EntityQuery CollidableQuery;
        [BurstCompile]
        public void OnCreate(ref SystemState state) {
            CollidableQuery = SystemAPI.QueryBuilder().WithAll<CollisionTagData>().Build();
            // The system skips its update until a BulletSpawnData entity exists.
            state.RequireForUpdate<BulletSpawnData>();
        }
        public void OnUpdate(ref SystemState state) {
            var command = state.World.GetOrCreateSystemManaged<KillablesCommandBufferSystem>();
            var ECB = command.CreateCommandBuffer();
            var ecBuffer = ECB.AsParallelWriter();
            
            // The audio clip buffer and the GameStats singleton must both exist. Otherwise the
            // whole pass is skipped for the frame and no hits are recorded.
            if (!SystemAPI.TryGetSingletonBuffer<AudioAuthoring.AudioClipElement>(out var audioClips))
                return;
            if(!SystemAPI.TryGetSingleton<GameStats>(out var gameStats))
                return;
            if(!SystemAPI.TryGetSingletonEntity<GameStats>(out var gameStatsHolder))
                return;

            var collisionJob = new CollisionJob {
                ecBuffer = ecBuffer,
                CollisionTags = state.GetComponentLookup<CollisionTagData>(false),
                LocalTransforms = state.GetComponentLookup<LocalTransform>(false),
                BulletData = state.GetComponentLookup<BulletData>(false),
                AudioClips = audioClips,
                HashMap = HashGrid.GridMap,
                gameStats = gameStats,
                gameStatsHolder = gameStatsHolder
            };
            // The job reads the shared grid map, so it is chained on the incoming dependency
            // rather than run standalone. It runs as one job, so its single copy of the stats
            // counts every hit of the frame.
            state.Dependency = collisionJob.Schedule(CollidableQuery, state.Dependency);

            // The command buffer system must wait for this job before playing back the kills,
            // damage and explosions it recorded.
            command.AddJobHandleForProducer(state.Dependency);
        }

    
        [BurstCompile]
        public partial struct CollisionJob : IJobEntity {
            [ReadOnly]
            public ComponentLookup<CollisionTagData> CollisionTags; // In Cache
            [ReadOnly]
            public ComponentLookup<LocalTransform> LocalTransforms; // In Cache
            [ReadOnly]
            public ComponentLookup<BulletData> BulletData; // In Cache
            [ReadOnly]
            public DynamicBuffer<AudioAuthoring.AudioClipElement> AudioClips;
            public EntityCommandBuffer.ParallelWriter ecBuffer;
            [ReadOnly]
            public NativeParallelMultiHashMap<int, HashGridData> HashMap;
            /// <summary>
            /// This is a per-job copy of the stats. Increments are written back to the holder
            /// entity through the command buffer, not to the singleton directly.
            /// </summary>
            public GameStats gameStats;
            public Entity gameStatsHolder;
            // Note: You Can not have more than 1 Collision _IJobEntity_ System Currently, as The Need to Generate a companion singleton CollisionDataHolder that is updated  performantly
            // is Not convenient with the way I have decided to Deconstruct the LocalTransform and CollisionTagData Components, 
            // This Is Because for Most Collision systems The reult is not concrete and therfore does not need to be synced
            // I.E if 2 Collision Systems Fire on the Same frame the chance of death is 2x hood but not guarenteed.
            // I could Create a Method with a NativeArray to a DynamicBuffer via ReadWrite But was not worth was not managble with the current setup in a resonable amount of time.
            void Execute([EntityIndexInQuery] int entityIndexInQuery, in Entity entity) {
                // Each entity only checks against others and only writes results to itself, the
                // new explosion or the stats holder. So a pair is handled once from each side, and
                // each side applies its own outcome.
                LocalTransform transform = LocalTransforms[entity];
                CollisionTagData collisionTag = CollisionTags.GetRefRO(entity).ValueRO;
                int3 originalCell = HashGrid.GetCell(transform.Position);
                // Scans a 5×5×5 block of cells, 125 buckets, up to two cells away in every axis.
                // The offset ranges are symmetric, so the swap of y and z in the next line still
                // visits the same block.
                for (int y = -2; y <= 2; y++) {
                    for (int z = -2; z <= 2; z++) {
                        for (int x = -2; x <= 2; x++) {
                            int3 newCell = new int3(originalCell.x + x, originalCell.y + z, originalCell.z + y);
                            NativeParallelMultiHashMapIterator<int> iteratior;
                            // Grid cells are looked up by hash, so one bucket can hold entities
                            // from more than one cell. The type and distance tests below decide
                            // the real hits.
                            if (HashMap.TryGetFirstValue(HashGrid.HashCell(newCell), out HashGridData nextEntity, out iteratior)) {
                                do {
                                    if (nextEntity.entity == entity) {
                                        // In a do-while, continue jumps to the TryGetNextValue
                                        // condition, so the iteration still advances past the
                                        // skipped entry.
                                        continue;
                                    }
                                    var other_collisionTag = CollisionTags[nextEntity.entity];
                                    LocalTransform other_transform = LocalTransforms[nextEntity.entity];
                                    if (CanCollide(collisionTag.entityType, other_collisionTag.entityType)) {
                                        var collsionPos = transform.Position;
                                        // When this entity is a moving bullet, its swept path
                                        // decides the hit, and the hit point replaces its
                                        // position. Explosions carry BulletData too but are
                                        // excluded, so they fall through to the radius test.
                                        if (BulletData.HasComponent(entity) && BulletData[entity].entityType != EntityTypes.Explosion) {
                                            var hitpos =transform.Position;
                                            if (CheckTunnel(BulletData[entity], collisionTag.radius, transform.Position, other_transform.Position, other_collisionTag.radius, out hitpos)) {
                                                continue;
                                            }
                                            collsionPos = hitpos;
                                        } else if(BulletData.HasComponent(nextEntity.entity) && BulletData[nextEntity.entity].entityType != EntityTypes.Explosion) {
                                            var hitpos = transform.Position;
                                            if (CheckTunnel(BulletData[nextEntity.entity], other_collisionTag.radius, other_transform.Position, transform.Position, collisionTag.radius, out hitpos)) {
                                                continue;
                                            }
                                            collsionPos = hitpos;
                                        }
                                        else {
                                            // Squared distances avoid a square root. For example,
                                            // radii 1 and 2 give a limit of 9, so a squared
                                            // distance of 9 still counts as a hit and 9.01 does
                                            // not.
                                            float distSquared = math.lengthsq(transform.Position - other_transform.Position);
                                            var radius = other_collisionTag.radius + collisionTag.radius;
                                            if (radius * radius < distSquared) {
                                                continue;
                                            }
                                        }
                                        HandleCollision(collsionPos, transform, collisionTag, entity, other_transform, other_collisionTag, nextEntity.entity, entityIndexInQuery);

                                    }
                                } while (HashMap.TryGetNextValue(out nextEntity, ref iteratior));
                            }
                        }
                    }
                }

            }
            /// <summary>
            /// Returns true when there is no hit this frame, which is why callers skip on true. The
            /// sweep must hit the other sphere, and the hit point must lie no farther from the
            /// bullet than the distance it moved this frame.
            /// </summary>
            public bool CheckTunnel(BulletData bulletData, float bulletSize, float3 bulletPos, float3 otherPos, float otherSize, out float3 hitpos) {
                if (!PhysicsUtils.SphereCastIntersection(in bulletPos, in bulletData.dir, in bulletSize, in otherPos, in otherSize, out hitpos, out float tfirst)) {
                    return true;
                }
                if (bulletData._FrameDistTraveld < math.length(bulletPos - hitpos)) {
                    return true;
                }
                return false;

            }
            /// <summary>
            /// One mask per EntityTypes value, in enum order. Bit n set means the type may collide
            /// with the type whose value is n. The table needs an entry for every enum value, or
            /// the lookup reads out of range.
            /// </summary>
            static readonly ulong[] collisionMasks = new ulong[] { // Hard Coded bit masks, indexed by EntityTypes
                0UL, // Default, can collide with no one
                72UL,
                88UL,
                742UL,
                100UL,
                24UL,
                ~0UL,
                8UL,
                0UL,
                72UL,
            };
            [BurstCompile]
            public bool CanCollide(EntityTypes self, EntityTypes other) {
                ulong mask = collisionMasks[(int)self];
                // For example, other = Ship (value 2) gives bit 1UL << 2 = 4.
                ulong octave = (1UL) << (int)other; // bijection from int to binary mask
                return (mask & octave) != 0UL;
            }
  
            /// <summary>
            /// Only records commands; nothing changes until the command buffer plays back. The sort
            /// key is the entity's index in the query, so playback order is deterministic.
            /// </summary>
            private void HandleCollision(float3 collsionPosition, LocalTransform transform, CollisionTagData colliderData, Entity entity, LocalTransform otherTransform, CollisionTagData otherCollisionTag, Entity otherEntity, int sortKey) {

                EntityTypes entityType = colliderData.entityType;
                switch (entityType) {
                    case EntityTypes.Bullet:
                    case EntityTypes.PlayerBullet:
                        // Update Game Stats
                        if (otherCollisionTag.entityType == EntityTypes.Enemy) {
                            // Counted once per enemy contact found by this bullet in this job.
                            gameStats.BulletsHit++;
                            ecBuffer.SetComponent(sortKey, gameStatsHolder, gameStats);
                        }
                        if (otherCollisionTag.entityType == EntityTypes.Bullet) { // Stops Bullets From Hitting Each Other ; )
                        } else {
                            BulletData bulletatr = BulletData[entity];
                            ecBuffer.AddComponent<KillAbleData>(sortKey, entity, new KillAbleData { KilledEntity = EntityTypes.Bullet, KilledBy = colliderData.entityType });
                            DOTSAudioManager.PlayAudioParallel(AudioClips[4], DOTSAudioManager.AudioTypes.Hit, transform.Position, ecBuffer, sortKey);
                            // Area damage spawns an explosion entity at the other entity's
                            // transform. The explosion has a collision radius equal to the damage
                            // area and a short lifetime, so the next pass applies area damage to
                            // enemies within that radius.
                            if (bulletatr.bulletDamageArea > 0) {
                                ecBuffer.AddComponent<KillAbleData>(sortKey, entity, new KillAbleData { KilledEntity = EntityTypes.Explosion, KilledBy = colliderData.entityType });
                                Entity explosion = ecBuffer.CreateEntity(sortKey);
                                ecBuffer.AddComponent(sortKey, explosion, otherTransform);
                                var explosionTag = new CollisionTagData { entityType = EntityTypes.Explosion, radius = bulletatr.bulletDamageArea };
                                ecBuffer.AddComponent(sortKey, explosion, explosionTag);
                                ecBuffer.AddComponent(sortKey, explosion, new HashGridEntity { entityType = EntityTypes.Explosion, Position = otherTransform.Position, collisionTagData = explosionTag });
                                // The explosion's BulletData type is Explosion. This keeps it out
                                // of the swept test above and lets enemies read its damage value.
                                ecBuffer.AddComponent(sortKey, explosion, new BulletData { entityType = EntityTypes.Explosion, bulletDamage = bulletatr.bulletDamage, bulletDamageArea = bulletatr.bulletDamageArea, dir = bulletatr.dir, flightSpeed = 0.00001f, lifeTime = 0.1f });
                                DOTSAudioManager.PlayAudioParallel(AudioClips[6], DOTSAudioManager.AudioTypes.Explode, transform.Position, ecBuffer, sortKey);

                            } else {
                                ecBuffer.AddComponent<KillAbleData>(sortKey, entity, new KillAbleData { KilledEntity = EntityTypes.Bullet, KilledBy = colliderData.entityType });

                            }
                        }
                        break;
                    case EntityTypes.Ship:
                        if (otherCollisionTag.entityType == EntityTypes.EnemyBullet) {
                            // Damage comes from the bullet's own BulletData. The lookup assumes
                            // every EnemyBullet carries that component.
                            BulletData bulletatr = BulletData[otherEntity];
                            ecBuffer.AddComponent(sortKey, entity, new DamagedTag { Ammount = bulletatr.bulletDamage, DamagedEntity = colliderData.entityType, DamagedBy = otherCollisionTag.entityType });
                        }else if (otherCollisionTag.entityType == EntityTypes.Enemy) {
                            // Contact with an enemy deals a fixed 10 damage.
                            ecBuffer.AddComponent(sortKey, entity, new DamagedTag { Ammount = 10.0, DamagedEntity = colliderData.entityType, DamagedBy = otherCollisionTag.entityType });

                        }
                        break;
                    case EntityTypes.Enemy:
                        if (otherCollisionTag.entityType == EntityTypes.Bullet || otherCollisionTag.entityType == EntityTypes.Explosion || otherCollisionTag.entityType == EntityTypes.PlayerBullet) {
                            // Bullets and explosions hitting an enemy must all carry BulletData,
                            // since the damage is read from it.
                            BulletData bulletatr = BulletData[otherEntity];
                            ecBuffer.AddComponent(sortKey, entity, new DamagedTag { Ammount = bulletatr.bulletDamage, DamagedEntity = colliderData.entityType, DamagedBy = otherCollisionTag.entityType });
                        } else if (otherCollisionTag.entityType == EntityTypes.Turret || otherCollisionTag.entityType == EntityTypes.Ship) {
                            // Touching a turret or the ship removes the enemy outright instead of
                            // damaging it.
                            ecBuffer.AddComponent(sortKey, entity, new KillAbleData { KilledEntity = colliderData.entityType, KilledBy = otherCollisionTag.entityType });
                        }
                        break;
                    case EntityTypes.EnemyBullet:
                        // Enemy bullets pass through each other but are removed on any other
                        // allowed contact.
                        if (otherCollisionTag.entityType != EntityTypes.EnemyBullet) {
                            ecBuffer.AddComponent<KillAbleData>(sortKey, entity, new KillAbleData { KilledEntity = colliderData.entityType, KilledBy = otherCollisionTag.entityType });
                            DOTSAudioManager.PlayAudioParallel(AudioClips[5], DOTSAudioManager.AudioTypes.EnemyHit, transform.Position, ecBuffer, sortKey);

                        }
                        break;
                    case EntityTypes.Turret:
                        if (otherCollisionTag.entityType == EntityTypes.EnemyBullet) {
                            BulletData bulletatr = BulletData[otherEntity];
                            ecBuffer.AddComponent(sortKey, entity, new DamagedTag { Ammount = bulletatr.bulletDamage, DamagedEntity = colliderData.entityType, DamagedBy = otherCollisionTag.entityType });
                        }else if (otherCollisionTag.entityType == EntityTypes.Enemy) {
                            ecBuffer.AddComponent<KillAbleData>(sortKey, entity, new KillAbleData { KilledEntity = colliderData.entityType, KilledBy = otherCollisionTag.entityType });

                        }
                        break;
                    case EntityTypes.DEFAULT:
                        // Default types are marked for removal with both fields set to DEFAULT.
                        ecBuffer.AddComponent<KillAbleData>(sortKey, entity, new KillAbleData { KilledEntity = EntityTypes.DEFAULT, KilledBy = EntityTypes.DEFAULT });
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
