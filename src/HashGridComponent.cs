/*
 * Position, entity type and collision data for spatial hashing; HashGridData also stores the
 * Entity, while HashGridEntity is the component form.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct HashGridData
{
    public Entity entity;
    public float3 pos;
    public EntityTypes entityType;
    public CollisionTagData collisionTagData;
}

public struct HashGridEntity : IComponentData
{
    public float3 Position;
    public EntityTypes entityType;
    public CollisionTagData collisionTagData;
}
