using Unity.Entities;
using UnityEngine;

/// <summary>
/// A buffer element to contain all Turret settings data.
/// </summary>
public struct TurretSettingsElement : IBufferElementData
{
    /// <summary>
    /// Copying these fields onto each spawn gives every turret of a type identical starting data.
    /// </summary>
    public Entity PrefabEntity;                 // Source entity to spawn in turrets
    public TurretComponentData TurretData;      // Turret data to spawn with the entity
    public HealthComponentData HealthComponent; // Health data to spawn with the entity
    /// <summary>
    /// Without this, a spawned turret would not take part in collision filtering.
    /// </summary>
    public CollisionTagData CollisionTagData;   // Collision settings to ensure spawned turret is fairly
    public BulletSpawnData bulletData;          // Bullet data to use in spawned turret, used for damage and damage type of bullet
    /// <summary>
    /// A blob reference, so every element that shares it reads the same immutable cost table; it
    /// must be created before it is read.
    /// </summary>
    public BlobAssetReference<Resources.ResourceBlob> costs;
}
