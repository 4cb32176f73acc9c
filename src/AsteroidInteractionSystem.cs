using Unity.Entities;
using Unity.Transforms;

/// <summary>
/// Holds the AsteroidInteractionBridge on its own system entity. When managed input has written a
/// new ray, it tests the ray against the asteroids that have a mounting point and writes back the
/// nearest hit, with the asteroid and its mounting point for the spawn request.
/// </summary>
[UpdateBefore(typeof(BuildingSpawnerSystem))]
partial struct AsteroidInteractionSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.EntityManager.AddComponent<AsteroidInteractionBridge>(state.SystemHandle);
    }

    public void OnUpdate(ref SystemState state)
    {
        var bridge = state.EntityManager.GetComponentData<AsteroidInteractionBridge>(state.SystemHandle);
        if (!bridge.HasNewInteraction)
            return;
        bridge.HasNewInteraction = false;
        bridge.FoundAstroid = false;
        float nearest = float.MaxValue;
        foreach (var (transform, mountingPoint, collider, asteroid) in
                 SystemAPI.Query<RefRO<LocalTransform>, RefRO<MountingPointComponentData>, RefRO<CollisionTagData>>().WithEntityAccess())
        {
            if (!PhysicsUtils.RaySphereIntersection(bridge.rayOrigin, bridge.rayDir, transform.ValueRO.Position, collider.ValueRO.radius, out _, out float distance) ||
                distance >= nearest)
                continue;
            nearest = distance;
            bridge.FoundAstroid = true;
            bridge.AstroidLocation = transform.ValueRO.Position;
            bridge.AsteroidScale = transform.ValueRO.Scale;
            bridge.spawnInfo.Asteroid = asteroid;
            bridge.spawnInfo.mountingPointData = mountingPoint.ValueRO;
        }
        state.EntityManager.SetComponentData(state.SystemHandle, bridge);
    }
}
