/*
 * An ECS component carrying a player position and velocity as float3 vectors.
 */
using Unity.Entities;
using Unity.Mathematics;

public struct PlayerBridgeComponent : IComponentData
{
    public float3 position;
    public float3 velocity;
}
