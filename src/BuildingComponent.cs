/*
 * Defines the building kinds and classes, the ECS component for each building, and a prefab buffer
 * element that pairs an entity prefab with a blob of resource costs. BuildingComponentData embeds
 * the asteroid data by value.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public enum BuildingTypes
{
    /// <summary>
    /// NONE has the value zero, so a default-initialized BuildingTypes field reads as NONE.
    /// </summary>
    NONE,
    ResourceMiner,
    BigTurret,
    BurstTurret,
    BasicTurret,
    MultiShotTurret,
    SniperTurret,
    GrenadeTurret
}
public enum BuildingClassTypes
{
    Combat,
    Defense,
    Healing,
    Utility,
    Upgrade
}
public struct BuildingComponentData : IComponentData
{
    public BuildingTypes buildingType;
    public BuildingClassTypes buildingClassType;
    public AsteroidComponentData asteroidComponentData;
}
public struct BuildingPrefabComponentData : IBufferElementData
{
    public Entity Prefab;
    public BlobAssetReference<Resources.ResourceBlob> costs;
    public BuildingClassTypes classType;
    public BuildingTypes buildingType;
}
