using Unity.Entities;

/// <summary>
/// Tag of the station's singleton entity, which StationBridge fills with health, collider,
/// transform and grid data.
/// </summary>
public struct StationBridgeComponent : IComponentData
{
}
