using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Unity.Transforms;
using Resources;
using Spaceshooter;
using Unity.Collections;

namespace Swarm
{
    /// <summary>
    /// A Singleton component data, holds ALL swarm settings. Editable via scriptable objects in the editor (see levelsettings.cs)
    /// </summary>
    [BurstCompile]
    public struct BoidSettingComponent : IComponentData
    {
        public float moveSpeed;
        public float turnSpeed;
        public float maxVisionDistance;


        /// <summary>
        /// Targets farther away than this are ignored when aiming.
        /// </summary>
        public float maxTargetDistance;

        /// <summary>
        /// The three flocking weights scale how strongly each rule steers the boid.
        /// </summary>
        public float alignment;
        public float cohesion;
        public float seperation;


        /// <summary>
        /// Steering weights toward the moth, the player and the current target.
        /// </summary>
        public float moth;
        public float player;
        public float target;
        public float avoidance;
        public float rateOfFire;
        public float fireCone;
        public int bulletType;
        /// <summary>
        /// Resources dropped on death, shared as one read-only blob.
        /// </summary>
        public BlobAssetReference<ResourceBlob> drops;

        public HealthComponentData healthComponentData;

    }


    /// <summary>
    /// Data element that exists on every single boid, can be limited as to reduce the number of bytes needed per boid for better cache coherency.
    /// </summary>
    [BurstCompile]
    public struct BoidComponent : IComponentData
    {
        /// <summary>
        /// Kept small because this struct sits on every boid, and each extra field costs memory
        /// across the whole swarm.
        /// </summary>
        public float3 moveDir;
        public BoidType boidType;
        /// <summary>
        /// Stored per boid so that it can differ from the shared setting.
        /// </summary>
        public float moveSpeed;
        public float timeSinceShot;
    }


    /// <summary>
    /// Values are used as indices into the boid settings buffer, so their order must match the
    /// buffer entries.
    /// </summary>
    public enum BoidType
    {
        STANDARD,   //0
        FAST,       //1
        SLOW,
        ANTIPLAYER,
        ANTITURRET,
        ANTIBASE
    }


    /// <summary>
    /// When a swarm spawner must be spawned, this data sets up the spawner.
    /// </summary>
    [BurstCompile]
    public struct SwarmSpawnerComponent : IComponentData
    {
        public BoidType boidType;

        // spawn Setup
        public float3 spawnCenter;
        /// <summary>
        /// Spawned boids start facing this direction, so it should be normalised.
        /// </summary>
        public float3 forwardDirection;
        public float spawnRadius;
        /// <summary>
        /// Unsigned, so it cannot be negative; a value of 0 spawns no boids.
        /// </summary>
        public uint unitCount;
    }


    /// <summary>
    /// A flexible data bank that can be added to by the editor. Used to spawn AI boids with unique settings.
    /// </summary>
    [BurstCompile]
    public struct BoidSettingBufferElement : IBufferElementData
    {
        /// <summary>
        /// One element per BoidType, at the index of that type's value.
        /// </summary>
        public Entity prefab;
        public BoidSettingComponent boidSettings;
    }
}
