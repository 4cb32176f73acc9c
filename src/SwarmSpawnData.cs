/*
 * A serializable inspector entry for a swarm spawn: position, radius, VFX prefab, delays before
 * and after spawning, and the boid type with its count.
 */
using System;
using Collision;
using Swarm;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[Serializable]
public struct SwarmSpawnData
{
    [Header("Spawner")]
    public Vector3 position;
    public float radius;
    public GameObject spawnVfx;
    public float DelayBeforeSpawn;
    public float DelayAfterSpawn;


    [Space(10)]
    [Header("Enemy")]
    public BoidType boidType;
    public uint count;
}
