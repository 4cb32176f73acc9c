using Legacy;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using static AudioAuthoring;

namespace Swarm
{
    public static class AimSolverSystems
    {
        /// <summary>
        /// Moves one boid and lets it shoot. It steers by the weights of its BoidType's settings:
        /// alignment, cohesion and separation among the neighbours within maxVisionDistance (found
        /// through the hash grid), the pull to the player (moth, player), the pull to its type's target
        /// (the player; the nearest turret for ANTITURRET; the station for ANTIBASE), and avoidance of
        /// asteroids; it turns by turnSpeed and moves at its own moveSpeed. When its target is within
        /// maxTargetDistance and the lead direction lies inside fireCone, it fires its bulletType at
        /// rateOfFire shots per second.
        /// </summary>
        [BurstCompile]
        public partial struct BoidUnitJob : IJobEntity
        {
            [ReadOnly] public float deltaTime;
            [ReadOnly] public ComponentLookup<LocalTransform> transfromLookup;
            [ReadOnly, DeallocateOnJobCompletion] public NativeArray<LocalTransform> allRoidTrans;
            public EntityCommandBuffer.ParallelWriter ecBuffer;
            [ReadOnly] public DynamicBuffer<BoidSettingBufferElement> boidSpawnData;
            public PlayerBridgeComponent playerBridge;
            [ReadOnly] public DynamicBuffer<BulletSpawnData> bulletBufferData;
            public AudioClipElement ShootAudio;
            [ReadOnly] public NativeParallelMultiHashMap<int, HashGridData> HashMap;
            public GameStats gameStats;
            public Entity gameStatsHolder;

            [BurstCompile]
            void Execute([EntityIndexInQuery] int entityIndexInQuery, in Entity entity, ref LocalTransform transform, ref BoidComponent boid, ref HashGridEntity hashEntity)
            {
                BoidSettingComponent settings = boidSpawnData[(int)boid.boidType].boidSettings;
                float3 position = transform.Position;

                float3 heading = float3.zero;
                float3 centre = float3.zero;
                float3 separation = float3.zero;
                int neighbours = 0;
                int cellRange = (int)math.ceil(math.max(settings.maxVisionDistance, settings.maxTargetDistance) / HashGrid._cellSize);
                int3 cell = HashGrid.GetCell(position);
                float3 turretPosition = float3.zero;
                float turretDistance = settings.maxTargetDistance;
                bool foundTurret = false;
                for (int x = -cellRange; x <= cellRange; x++)
                for (int y = -cellRange; y <= cellRange; y++)
                for (int z = -cellRange; z <= cellRange; z++)
                {
                    var scanned = new int3(cell.x + x, cell.y + y, cell.z + z);
                    if (!HashMap.TryGetFirstValue(HashGrid.HashCell(scanned), out HashGridData other, out var iterator))
                        continue;
                    do
                    {
                        // Cells can share a hash, so an entry counts only in its own cell.
                        var entryCell = HashGrid.GetCell(other.pos);
                        if (entryCell.x != scanned.x || entryCell.y != scanned.y || entryCell.z != scanned.z)
                            continue;
                        float distance = math.distance(other.pos, position);
                        if (other.entityType == EntityTypes.Turret && distance <= turretDistance)
                        {
                            turretDistance = distance;
                            turretPosition = other.pos;
                            foundTurret = true;
                        }
                        // Grid entries are from the last grid update, so a neighbour may have died
                        // since then.
                        if (other.entityType != EntityTypes.Enemy || other.entity == entity || distance > settings.maxVisionDistance || distance == 0 ||
                            !transfromLookup.TryGetComponent(other.entity, out LocalTransform otherTransform))
                            continue;
                        neighbours++;
                        heading += math.forward(otherTransform.Rotation);
                        centre += other.pos;
                        separation += (position - other.pos) / distance * (1 - distance / settings.maxVisionDistance);
                    } while (HashMap.TryGetNextValue(out other, ref iterator));
                }

                float3 steer = float3.zero;
                if (neighbours > 0)
                {
                    steer += math.normalizesafe(heading) * settings.alignment;
                    steer += math.normalizesafe(centre / neighbours - position) * settings.cohesion;
                    steer += separation * settings.seperation;
                }

                // The moth pull is constant; the player pull grows as the boid strays past its
                // targeting distance.
                float3 toPlayer = playerBridge.position - position;
                steer += math.normalizesafe(toPlayer) * (settings.moth + settings.player * math.saturate(math.length(toPlayer) / settings.maxTargetDistance - 1));

                // StationBridge keeps the station at the world origin.
                float3 targetPosition = playerBridge.position;
                float3 targetVelocity = playerBridge.velocity;
                if (boid.boidType == BoidType.ANTIBASE || (boid.boidType == BoidType.ANTITURRET && !foundTurret))
                {
                    targetPosition = float3.zero;
                    targetVelocity = float3.zero;
                }
                else if (boid.boidType == BoidType.ANTITURRET)
                {
                    targetPosition = turretPosition;
                    targetVelocity = float3.zero;
                }
                steer += math.normalizesafe(targetPosition - position) * settings.target;

                foreach (var roid in allRoidTrans)
                {
                    float3 away = position - roid.Position;
                    float reach = settings.maxVisionDistance + roid.Scale;
                    float distance = math.length(away);
                    if (distance < reach)
                        steer += math.normalizesafe(away) * settings.avoidance * (1 - distance / reach);
                }

                float3 wanted = math.normalizesafe(steer, boid.moveDir);
                boid.moveDir = math.normalizesafe(boid.moveDir + (wanted - boid.moveDir) * math.saturate(settings.turnSpeed * deltaTime), boid.moveDir);
                transform.Position = position + boid.moveDir * boid.moveSpeed * deltaTime;
                transform.Rotation = quaternion.LookRotationSafe(boid.moveDir, math.up());
                hashEntity.Position = transform.Position;

                boid.timeSinceShot += deltaTime;
                if (settings.rateOfFire <= 0 || boid.timeSinceShot < 1 / settings.rateOfFire ||
                    math.distance(targetPosition, transform.Position) > settings.maxTargetDistance)
                    return;
                BulletSpawnData bullet = bulletBufferData[settings.bulletType];
                if (!Interceptor.intercept(transform.Position, bullet.flightSpeed, targetPosition, targetVelocity, out float3 aim, out float3 _) ||
                    !TurretSystem.TurretJob.IsDirectionWithinCone(boid.moveDir, aim, settings.fireCone))
                    return;
                BulletSpawner.Spawn(ecBuffer, entityIndexInQuery, bullet, transform.Position, quaternion.LookRotationSafe(aim, math.up()), aim, gameStats, gameStatsHolder);
                DOTSAudioManager.PlayAudioParallel(ShootAudio, DOTSAudioManager.AudioTypes.EnemyShoot, transform.Position, ecBuffer, entityIndexInQuery);
                boid.timeSinceShot = 0;
            }
        }
    }
}
