/*
 * Defines a designer-editable settings asset for swarm boids and the ECS system that runs the
 * per-boid job every frame. BoidSettingData holds inspector values, and its explicit cast copies
 * them into an unmanaged BoidSettingComponent, turning the drop list into a blob. BoidSystem
 * builds its entity queries once in OnCreate. OnUpdate exits early unless the settings buffer,
 * player bridge, bullet spawn buffer, game stats and audio buffer singletons all exist. It then
 * snapshots asteroid transforms, prepares a parallel command buffer and schedules BoidUnitJob over
 * every boid. Commands the job records are played back later by the end-of-simulation command
 * buffer system.
 */
using Legacy;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.UniversalDelegates;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using static AudioAuthoring;
using static Swarm.AimSolverSystems;

namespace Swarm
{
    [CreateAssetMenu(fileName = "BoidsStettings", menuName = "ScriptableObjects/BoidSettingData")]
    public class BoidSettingData : ScriptableObject
    {


        [Header("Base")]
        public float moveSpeed = 30;
        public float turnSpeed = 2;
        public float maxVisionDistance = 50;
        public float maxTargetDistance = 200;

        [Space(15)]
        [Header("Steering")]
        public float alignment = 0.9f;
        /// <summary>
        /// Boids want to stay closer together
        /// </summary>
        public float cohesion = 0.25f;
        /// <summary>
        /// How close boids want to be to their neighbours.
        /// </summary>
        public float seperation = 1.3f;
        /// <summary>
        /// boids prefer to be near the player
        /// </summary>
        public float moth = 0.01f;
        /// <summary>
        /// weight of the "Stay near player" force
        /// </summary>
        public float player = 1f;
        /// <summary>
        /// how important the goto target position is
        /// </summary>
        public float target = 1;
        /// <summary>
        /// how important, avoiding collision is
        /// </summary>
        public float avoidance = 50;
        /// <summary>
        /// Cone of vision for targeting roids
        /// </summary>
        public float fireCone = 10;


        [Space(15)]
        [Header("Shooting")]
        public float rateOfFire;
        public int bulletType = 1;

        [Space(15)]
        [Header("Resource Drops")]
        [SerializeField]
        public Resources.Resource[] drops;

        [Space(15)]
        [Header("Health Settings")]
        [SerializeField]
        public HealthComponentData healthData;


        /// <summary>
        /// The cast copies each field one-to-one, so a field added here must also exist on
        /// BoidSettingComponent. Drops become a blob through GetAsBlob so that jobs can read them.
        /// </summary>
        public static explicit operator BoidSettingComponent(BoidSettingData SO)
        {
            return new BoidSettingComponent
            {
                moveSpeed = SO.moveSpeed,
                turnSpeed = SO.turnSpeed,
                maxVisionDistance = SO.maxVisionDistance,
                maxTargetDistance = SO.maxTargetDistance,

                alignment = SO.alignment,
                cohesion = SO.cohesion,
                seperation = SO.seperation,
                moth = SO.moth,
                player = SO.player,
                target = SO.target,
                avoidance = SO.avoidance,
                fireCone = SO.fireCone,

                rateOfFire = SO.rateOfFire,
                bulletType = SO.bulletType,

                drops = Resources.Resource.GetAsBlob(SO.drops),
                healthComponentData = SO.healthData,
            };
        }
    }
    /// Main logic for the swarm
    [UpdateInGroup(typeof(KillableSystemsGroup))]
    [BurstCompile]
    partial struct BoidSystem : ISystem
    {

        EntityQuery boidQuery;
        EntityQuery turretQuery;
        EntityQuery roidQuery;
        [BurstCompile]
        void OnCreate(ref SystemState state)
        {
            // Each query matches entities that have both listed components. roidQuery only
            // supplies positions for the transform snapshot taken each update.
            boidQuery = SystemAPI.QueryBuilder().WithAll<BoidComponent, LocalTransform>().Build();
            turretQuery = SystemAPI.QueryBuilder().WithAll<TurretComponentData, LocalTransform>().Build();
            roidQuery   = SystemAPI.QueryBuilder().WithAll<LocalTransform, AsteroidComponentData>().Build();
        }
        
        void OnUpdate(ref SystemState state)
        {
            //boids spawn data
            if (!SystemAPI.TryGetSingletonBuffer<BoidSettingBufferElement>(out var boidSpawnData, false)) return;
            if (!SystemAPI.TryGetSingleton<PlayerBridgeComponent>(out var playerBridge)) return;

            //bullet spawn data
            if (!SystemAPI.TryGetSingletonBuffer<BulletSpawnData>(out var bulletBufferData, false)) return;
            if (!SystemAPI.TryGetSingleton<GameStats>(out var gameStats) || !SystemAPI.TryGetSingletonEntity<GameStats>(out var gameStatsHolder)) return;

            // From this call on, the system updates only while the end-simulation command buffer
            // singleton exists.
            state.RequireForUpdate<EndSimulationEntityCommandBufferSystem.Singleton>();


       

            // This is a copy of asteroid transforms taken at this point in the frame. It is
            // allocated with TempJob so that it can be handed to the job.
            var allRoidTrans = roidQuery.ToComponentDataArray<LocalTransform>(Allocator.TempJob);
            EndSimulationEntityCommandBufferSystem ecSystem = state.World.GetOrCreateSystemManaged<EndSimulationEntityCommandBufferSystem>();
            EntityCommandBuffer ec = ecSystem.CreateCommandBuffer();
            // A parallel writer lets job threads record commands concurrently into the single
            // buffer created above.
            EntityCommandBuffer.ParallelWriter ecBuffer = ec.AsParallelWriter();
            // sound stuff
            if (!SystemAPI.TryGetSingletonBuffer<AudioClipElement>(out var sounds, false)) { allRoidTrans.Dispose(); return; }

            // The transform lookup is writable, and ShootAudio reads index 1 of the audio buffer,
            // so that buffer needs at least two entries.
            var BoidUnitJob = new BoidUnitJob()
            {
                deltaTime = state.WorldUnmanaged.Time.DeltaTime,
                transfromLookup = state.GetComponentLookup<LocalTransform>(false),
                allRoidTrans = allRoidTrans,
                ecBuffer = ecBuffer,
                boidSpawnData = boidSpawnData,
                playerBridge = playerBridge,
                bulletBufferData = bulletBufferData,
                ShootAudio = sounds[1],
                HashMap = HashGrid.GridMap,
                gameStats = gameStats,
                gameStatsHolder = gameStatsHolder,
            };

            // Chaining on state.Dependency makes the job wait for earlier jobs that touch the same
            // components.
            state.Dependency = BoidUnitJob.ScheduleParallel(boidQuery, state.Dependency);
            // Registering the handle makes the command buffer system complete this job before it
            // plays back the recorded commands.
            ecSystem.AddJobHandleForProducer(state.Dependency);

        }
    }
}
