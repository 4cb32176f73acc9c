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

        public static LocalTransform Identity => new LocalTransform { Rotation = quaternion.identity, Scale = 1f };
        public static LocalTransform FromPosition(float3 position) => new LocalTransform { Position = position, Rotation = quaternion.identity, Scale = 1f };
        public static LocalTransform FromPositionRotation(float3 position, quaternion rotation) =>
            new LocalTransform { Position = position, Rotation = rotation, Scale = 1f };
        public static LocalTransform FromPositionRotationScale(float3 position, quaternion rotation, float scale) =>
            new LocalTransform { Position = position, Rotation = rotation, Scale = scale };
        public float3 Forward() => math.rotate(Rotation, new float3(0f, 0f, 1f));
        public float3 Up() => math.rotate(Rotation, new float3(0f, 1f, 0f));
        public float3 Right() => math.rotate(Rotation, new float3(1f, 0f, 0f));
    }

    // The game only adds it; nothing computes it.
    public struct LocalToWorld : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
    }

    public struct Parent : IComponentData
    {
        public Entity Value;
    }
}
