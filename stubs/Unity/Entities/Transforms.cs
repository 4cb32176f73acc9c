// Stand-in for the Unity engine (ECS: transform components; no transform system runs): only the members the game calls; not the engine.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
        public float Scale;

        public static LocalTransform FromPositionRotation(float3 position, quaternion rotation) =>
            new LocalTransform { Position = position, Rotation = rotation, Scale = 1f };
    }

    // The game only adds it; nothing computes it.
    public struct LocalToWorld : IComponentData
    {
    }

    public struct Parent : IComponentData
    {
        public Entity Value;
    }
}
