/*
 * A buffer of particle prefab entities, a spawn request with prefab, transform and lifetime, and a
 * component tag carrying a lifetime.
 */
using Unity.Entities;

public struct ParticalSystemComponentData : IBufferElementData
{
    public Entity particlePrefab;
}
public struct ParticleSpawnComponentData : IComponentData
{
    public Entity prefab;
    public Unity.Transforms.LocalTransform transform;
    public float lifeTime;
}
public struct ParticleSystemTag : IComponentData
{
    public float lifeTime;
}
