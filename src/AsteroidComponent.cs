/*
 * ECS data for asteroids: gathering rate and resource type, a spawn area with DoSpawn and DidSpawn
 * flags, a bridge holding a ray, a hit result and a nested BuildingSpawnInfo, and a prefab buffer
 * element that bundles mounting-point and collider settings.
 */
using Unity.Entities;
using Unity.Mathematics;


public struct AsteroidComponentData : IComponentData
{
    public float GatheringRate;
    public Resources.ResourceType ResType;
}
public struct AsteroidAreaComponentData : IComponentData
{
    public float3 SpawnArea;
    public float3 Center;
    public quaternion Rotation;
    public int SpawnAmmount;
    public float2 ScaleRange;
    public bool DoSpawn;
    public bool DidSpawn;
}
public struct AsteroidInteractionBridge : IComponentData
{
    public bool HasNewInteraction;
    public bool FoundAstroid;
    public float3 AstroidLocation;
    public float AsteroidScale;
    public float3 rayOrigin;
    public float3 rayDir;
    public BuildingSpawnInfo spawnInfo;
}
public struct AsteroidPrefabElement : IBufferElementData
{
    public Entity Prefab;
    public float3 MountingPosition;
    public float MountingPointScaling;
    public quaternion MountingPointRotation;
    public bool HasMountingPoint;
    /// <summary>
    /// As a struct field, this copies the gathering rate and resource type by value into each
    /// buffer element.
    /// </summary>
    public AsteroidComponentData asteroidComponentData;
    public CollisionTagData asteroidColliderData;
}
public struct BuildingSpawnInfo
{
    public bool SpawnBuilding;
    public BuildingTypes BuildingType;
    public BuildingClassTypes buildingClassType;
    public MountingPointComponentData mountingPointData;
    public Entity Asteroid;
}
