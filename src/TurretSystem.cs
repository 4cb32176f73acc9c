/*
 * Aims and fires every turret at the nearest boid in range, once per frame. OnUpdate copies all
 * boid data into temporary arrays and schedules TurretJob in parallel over the turret entities.
 * The job records every change (rotation, timers, bullets, sounds) into an end-of-simulation
 * command buffer, so nothing is applied until that buffer plays back. Each turret turns toward a
 * predicted intercept and fires only when the intercept lies inside its cone. It then counts down
 * its burst and cooldown timers before spawning bullets.
 */
using Legacy;
using Swarm;
using TMPro;
using Unity.Burst;
using Unity.Burst.CompilerServices;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

[UpdateInGroup(typeof(KillableSystemsGroup))]
[BurstCompile]
partial struct TurretSystem :ISystem
{
    private EntityQuery boidQuery;
    private EntityQuery turretQuery;
    
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        // The system does not update until a CameraInfo singleton exists.
        state.RequireForUpdate<CameraInfo>();
        boidQuery = SystemAPI.QueryBuilder()
            .WithAll<BoidComponent>()
            .WithAll<LocalTransform>()
            .Build();
        
        turretQuery = SystemAPI.QueryBuilder()
            .WithAll<TurretComponentData>()
            .WithAll<LocalTransform>()
            .Build();
    }
  public void OnUpdate(ref SystemState state)
    {
        // If any of these singletons is missing, the update returns before allocating or
        // scheduling anything.
        if (!SystemAPI.TryGetSingletonBuffer(out DynamicBuffer<TurretSettingsElement> settingsBuffer)) return;
        if (!SystemAPI.TryGetSingletonBuffer(out DynamicBuffer<AudioAuthoring.AudioClipElement> AudioClips)) return;
        if (!SystemAPI.TryGetSingleton(out GameStats gameStats) || !SystemAPI.TryGetSingletonEntity<GameStats>(out Entity gameStatsEntity)) return;
    
        // The two arrays come from the same query with no structural change between them, so index
        // i refers to the same boid in both. They are freed by DeallocateOnJobCompletion, not
        // here.
        var boids = boidQuery.ToComponentDataArray<BoidComponent>(Allocator.TempJob);
        var boidTransforms = boidQuery.ToComponentDataArray<LocalTransform>(Allocator.TempJob);
    
        var ecbSystem =
            (EndSimulationEntityCommandBufferSystem)state.World.GetOrCreateSystemManaged(
            typeof(EndSimulationEntityCommandBufferSystem));

        // Commands recorded here play back at the end of simulation. Registering the job handle
        // below makes playback wait for the job to finish.
        var ecb = ecbSystem.CreateCommandBuffer();

        var job = new TurretJob
        {
            deltaTime = state.World.Time.DeltaTime,
            allBoids = boids,
            allBoidsTransfroms = boidTransforms,
            ecBuffer = ecb.AsParallelWriter(),
            turretSettings = settingsBuffer,
            AudioClips = AudioClips,
            gameStats = gameStats,
            gameStatsHolder = gameStatsEntity
        };

        state.Dependency = job.ScheduleParallel(turretQuery, state.Dependency);
        ecbSystem.AddJobHandleForProducer(state.Dependency);
    }
    
    [BurstCompile]
    public partial struct TurretJob : IJobEntity
{
    [ReadOnly] public float deltaTime;
    public EntityCommandBuffer.ParallelWriter ecBuffer;
    /// <summary>
    /// Every turret reads these arrays, and the job frees them when it completes.
    /// </summary>
    [ReadOnly, DeallocateOnJobCompletion] public NativeArray<BoidComponent> allBoids;

    [ReadOnly, DeallocateOnJobCompletion] public NativeArray<LocalTransform> allBoidsTransfroms;
    [ReadOnly] public DynamicBuffer<TurretSettingsElement> turretSettings;
    [ReadOnly] public DynamicBuffer<AudioAuthoring.AudioClipElement> AudioClips;
    /// <summary>
    /// A per-job copy that is handed to BulletSpawner for each spawned bullet.
    /// </summary>
    public GameStats gameStats;
    public Entity gameStatsHolder;
    
    [BurstCompile]
    void Execute([EntityIndexInQuery] int entityIndexInQuery,ref LocalTransform transform, ref TurretComponentData data,in Entity entity)
    {
        // A working copy with scale forced to 1. Only this copy is rotated. The rotation is
        // written back through the command buffer, so transform itself still holds last frame's
        // rotation.
        LocalTransform newTransform = new LocalTransform();
        newTransform.Position = transform.Position;
        newTransform.Scale = 1;
        newTransform.Rotation = transform.Rotation;
        
        LocalTransform closestTarget = new LocalTransform();
        BoidComponent boidComponent = new BoidComponent();
        
        // range starts at TargetingDistance and shrinks to each accepted distance, so the loop
        // keeps the nearest boid. Because the test is <=, a tie goes to the later index.
        float range = data.TargetingDistance;
        bool hasTarget = false;
        for (int i = 0; i < allBoidsTransfroms.Length; i++)
        {
            var dist = math.length(allBoidsTransfroms[i].Position - newTransform.Position); 
            if (dist <= range)
            {
                range = dist;
                closestTarget = allBoidsTransfroms[i];
                boidComponent = allBoids[i];
                hasTarget = true;
            }
        }
        
        if (!hasTarget)
            return;
        
        // Uses the bullet flight speed and the boid's velocity (moveDir times moveSpeed). If no
        // intercept is found, the turret neither turns nor fires this frame.
        if (!Interceptor.intercept(
            origin: newTransform.Position,
            projectileSpeed: turretSettings[data.settingsRef].bulletData.flightSpeed,
            targetPos: closestTarget.Position,
            targetVelocity: boidComponent.moveDir * boidComponent.moveSpeed,
            out float3 intercept,
            out float3 dirToShoot)) return;
        
        LerpTurnToDirection(ref newTransform.Rotation, intercept, data.RotationSpeed, deltaTime);
        
        ecBuffer.SetComponent(entityIndexInQuery,entity, newTransform);
        // Later SetComponent calls for data in the same frame are played back after this one, so
        // the last recorded data wins.
        ecBuffer.SetComponent(entityIndexInQuery,entity, data);
        
        bool isInConeRange = IsDirectionWithinCone(math.forward(newTransform.Rotation), intercept, data.TargetAngle);
        
        if (!isInConeRange) return;

        // The burst timer must go negative before the cooldown is checked, so the cooldown only
        // counts down between bursts. A shot is fired only when both timers are below zero.
        if (data.burstTime >= 0)
        {
            data.burstTime -= deltaTime;
            ecBuffer.SetComponent(entityIndexInQuery,entity, data);
            return;
        }
        
        if (data.FireCooldown >= 0)
        {
            data.FireCooldown -= deltaTime;
            ecBuffer.SetComponent(entityIndexInQuery,entity, data);
            return;
        }
        
        // The +1 keeps the seed nonzero. For example, entityIndexInQuery 0 gives a product of 0,
        // so the seed is 1 on every frame.
        var random = new Unity.Mathematics.Random((uint)(deltaTime * 100000d * entityIndexInQuery) % 106453u
                                                  * math.hash(dirToShoot) % 90679u
                                                  + 1u);

        if (data.MultiShot > 0)
        {
            for (int i = 0; i < data.MultiShot; i++)
            {
                // Direction and position come from transform, which still holds the rotation from
                // before this frame's turn.
                var coneDirection = math.normalize(math.forward(transform.Rotation));
                float maxAngleRadians = math.radians(data.ScatterAngle);
           
                var scatteredDirection =
                    GetRandomDirectionInCone(ref random, coneDirection, maxAngleRadians);
            
                BulletSpawner.Spawn(ecBuffer, entityIndexInQuery,
                    turretSettings[data.settingsRef].bulletData,transform.Position,transform.Rotation,
                scatteredDirection,gameStats,gameStatsHolder);   
            }
        }
        else
        {
            var coneDirection = math.normalize(math.forward(transform.Rotation));
            float maxAngleRadians = math.radians(data.ScatterAngle);
            var scatteredDirection =
                GetRandomDirectionInCone(ref random, coneDirection, maxAngleRadians);
            
            BulletSpawner.Spawn(ecBuffer, entityIndexInQuery,
                turretSettings[data.settingsRef].bulletData,transform.Position,transform.Rotation,
                scatteredDirection,gameStats,gameStatsHolder);
        }
        
        // One shoot sound per firing, regardless of how many bullets MultiShot spawned.
        DOTSAudioManager.PlayAudioParallel
        (AudioClips[0],DOTSAudioManager.AudioTypes.Shoot,transform.Position,ecBuffer,entityIndexInQuery);
        
        // Adding to the timer keeps any overshoot. For example, a burstTime of -0.01 with a
        // burstDelta of 0.1 becomes 0.09.
        data.burstTime += data.burstDelta;
        data.BurstRoundsFired++;
        
        // Once BurstRounds shots have been fired, the cooldown gains FireDelay and the round
        // counter restarts.
        if (data.BurstRoundsFired >= data.BurstRounds)
        {
            data.FireCooldown += data.FireDelay;
            data.BurstRoundsFired = 0;
        }
        
        ecBuffer.SetComponent(entityIndexInQuery,entity, data);
    }
    
    /// <summary>
    /// Returns a unit vector tilted from direction by a random angle up to maxAngleRadians. Its
    /// rotation around direction is also random. A maxAngleRadians of 0 returns direction itself.
    /// </summary>
    public static float3 GetRandomDirectionInCone(
        ref Unity.Mathematics.Random random,
        float3 direction,
        float maxAngleRadians)
    {
        // Build perpendicular basis
        float3 right = math.normalize(math.abs(direction.y) < 0.999f
            ? math.cross(direction, math.up())
            : math.cross(direction, new float3(1, 0, 0)));
        // Crossing with the x axis when direction is nearly vertical (|y| >= 0.999) avoids a
        // near-zero cross product with up.
        float3 realUp = math.normalize(math.cross(direction, right));
        
        // Random angle within cone
        float angle = random.NextFloat(0f, maxAngleRadians); // Angle from forward
        float phi = random.NextFloat(0f, math.PI2);          // Rotation around forward
        
        float sinAngle = math.sin(angle);
        float cosAngle = math.cos(angle);
        
        // Compute direction using spherical coordinates
        float3 scatteredDirection =
            cosAngle * direction +
            sinAngle * math.cos(phi) * right +
            sinAngle * math.sin(phi) * realUp;
        
        return math.normalize(scatteredDirection);
    }
    
    /// <summary>
    /// Slerps rotation part of the way toward a look rotation along targetDirection. Non-finite or
    /// near-zero input leaves rotation unchanged.
    /// </summary>
    public static void LerpTurnToDirection(ref quaternion rotation, float3 targetDirection, float turnSpeed, float deltaTime)
    {
        if (!math.all(math.isfinite(targetDirection)) || math.lengthsq(targetDirection) < 1e-5f)
        {
            return;
        }

        float3 normTargetDir = math.normalize(targetDirection);

        if (math.lengthsq(normTargetDir) < 1e-5f || !math.all(math.isfinite(normTargetDir)))
        {
            return;
        }

        quaternion targetRot = quaternion.LookRotationSafe(normTargetDir, math.up());
        // The step is the fraction turnSpeed*deltaTime, clamped to 0..1. For example, 5 * 0.016
        // moves the rotation 8% of the way this frame. Large products snap it fully onto the
        // target.
        float lerpFactor = math.saturate(turnSpeed * deltaTime);

        rotation = math.slerp(rotation, targetRot, lerpFactor);

        if (!math.all(math.isfinite(rotation.value)))
        {
            // A non-finite slerp result is replaced with identity, so no NaN rotation is written
            // back.
            rotation = quaternion.identity;
        }
    }
    
    /// <summary>
    /// Compares the cosine of the angle between the two normalized directions against
    /// cos(coneAngleDegrees). For example, 30 degrees accepts a dot product of 0.866 or more.
    /// </summary>
    public static bool IsDirectionWithinCone(float3 forwardDirection, float3 testDirection, float coneAngleDegrees)
    {
        // Convert angle to radians
        float coneAngleRadians = math.radians(coneAngleDegrees);

        // Compute cosine of the cone's half angle
        float cosHalfAngle = math.cos(coneAngleRadians);

        // Compute dot product
        float dot = math.dot(math.normalize(forwardDirection), math.normalize(testDirection));

        // If dot product ≥ cos(halfAngle), the direction is within the cone
        return dot >= cosHalfAngle;
    }
}
}
