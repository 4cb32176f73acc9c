/*
 * An ECS component holding a camera LocalTransform plus its right, up and forward vectors.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

public struct CameraInfo : IComponentData
{
    public LocalTransform transform;
    public float3 right;
    public float3 up;
    public float3 forward;
}
