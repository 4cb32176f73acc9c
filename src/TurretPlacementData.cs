using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Component data for turret placement entities, Controls where and what turret entities are needed.
/// </summary>
public struct TurretPlacementData : IComponentData
{
    /// <summary>
    /// World position for the spawned turret; the misspelled field name must be kept as is.
    /// </summary>
    public float3 Posititon;    // Where Turret entities need to be spawned
    public int PrefabIndex;
    /// <summary>
    /// Acts as a request flag and is likely cleared once the turret has been spawned.
    /// </summary>
    public bool spawn;         // Requesting turret entity
}
