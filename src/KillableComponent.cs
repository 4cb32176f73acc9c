/*
 * Two ECS components: one records which entity type was killed and by which type, the other holds
 * a float lifetime.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;

public struct KillAbleData : IComponentData
{
    public EntityTypes KilledEntity;
    public EntityTypes KilledBy;
}
[BurstCompile]
public struct KillAfterTimeComponent : IComponentData
{
    public float lifetime;
}
