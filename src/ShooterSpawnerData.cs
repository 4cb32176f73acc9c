/*
 * An ECS component holding the pending bullet count, shot spacing, origin, direction, inaccuracy,
 * speed and maximum distance.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct ShooterSpawnerData : IComponentData
{
    public uint bulletsPending;
    public float disBetweenShots;
    public float3 position;
    public float3 direction;
    public float inacuracy;
    public float speed;
    public float maxDistance;
}
