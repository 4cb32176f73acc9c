using System;
using Unity.Entities;

/// <summary>
/// Spherical collider; entityType lets collision code decide which pairs react.
/// </summary>
[Serializable]
public struct CollisionTagData : IComponentData
{
    public float radius;
    public EntityTypes entityType;
}
