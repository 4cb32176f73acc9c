/*
 * An ECS component pointing to an immutable blob asset of resource drops.
 */
using Unity.Entities;
using Unity.Mathematics;


public struct ResourceDropData : IComponentData
{
    public BlobAssetReference<Resources.ResourceBlob> drops;
}
