/*
 * Holds bullet data in three forms: a serialized inspector entry, a spawn buffer element with the
 * same stats plus an entity prefab, and a runtime component for each bullet that adds direction,
 * previous position and per-frame distance.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
public struct BulletData : IComponentData
{
    public float flightSpeed;
    public float3 dir;
    public float3 previousPos;
    public float _FrameDistTraveld;
    public float lifeTime;
    public float bulletDamage;
    public float bulletDamageArea;
    public EntityTypes entityType;
}

/// <summary>
/// The speed, lifetime, damage, damage area and entity type stats appear in all three structs, so
/// adding a stat means changing each of them.
/// </summary>
public struct BulletSpawnData : IBufferElementData
{
    public Entity prefab;
    public float flightSpeed;
    public float lifeTime;
    public float bulletDamage;
    public float bulletDamageArea;
    public EntityTypes entityType;
}

[Serializable]
public struct BulletTypeData
{
    [SerializeField]public GameObject bulletPrefab;
    [SerializeField]public float bulletSpeed;
    [SerializeField]public float bulletLifeTime;
    [SerializeField]public float bulletDamage;
    [SerializeField]public float bulletDamageArea;
    [SerializeField]public EntityTypes entityType;
}
