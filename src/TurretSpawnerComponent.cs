using Unity.Entities;
using UnityEngine;

/// <summary>
/// Data on how turrets will be spawned for the turret spawning sytem.
/// </summary>
public struct TurretSpawnerComponent : IComponentData
{
    /// <summary>
    /// Must be a converted prefab entity, not a scene GameObject.
    /// </summary>
    public Entity prefab;                   // Source entity for turret to spawn
    /// <summary>
    /// Copied onto each spawned turret as its starting state.
    /// </summary>
    public TurretComponentData TurretData;  // Controlled data turret spawns with
}
