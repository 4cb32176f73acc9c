/*
 * An ECS component holding a single boolean shoot input flag.
 */
using Unity.Entities;

public struct PlayerInput : IComponentData
{
    public bool shoot;
}
