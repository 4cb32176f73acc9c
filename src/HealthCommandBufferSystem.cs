using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(Collision.CollisionSystem))]
[UpdateAfter(typeof(HealthSystem))]
public partial class HealthCommandBufferSystem : EntityCommandBufferSystem
{
}
