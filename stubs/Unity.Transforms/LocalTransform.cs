// Stand-in for Unity.Transforms' LocalTransform: position, rotation and uniform scale.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public float Scale;
        public quaternion Rotation;

        public static readonly LocalTransform Identity = new LocalTransform { Scale = 1f, Rotation = quaternion.identity };

        public static LocalTransform FromPositionRotationScale(float3 position, quaternion rotation, float scale) =>
            new LocalTransform { Position = position, Rotation = rotation, Scale = scale };

        public static LocalTransform FromPosition(float3 position) => new LocalTransform { Position = position, Rotation = quaternion.identity, Scale = 1f };

        public float4x4 ToMatrix() => float4x4.TRS(Position, Rotation, new float3(Scale));
    }
}
