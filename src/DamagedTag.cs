/*
 * An ECS component recording a damage amount, the damaged entity's type and the type that dealt
 * the damage.
 */
using Unity.Entities;

public struct DamagedTag : IComponentData
{
    public double Ammount;
    public EntityTypes DamagedEntity;
    public EntityTypes DamagedBy;
}
