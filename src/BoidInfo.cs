/*
 * An ECS component whose single field is an unsigned boid count, so it cannot go negative.
 */
using Unity.Burst;
using Unity.Entities;
using Swarm;
using Unity.Mathematics;

[BurstCompile]
public struct BoidInfo : IComponentData
{
    public uint currentBoidCount;

}
