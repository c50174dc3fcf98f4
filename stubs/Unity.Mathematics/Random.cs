// Stand-in for Unity.Mathematics' Random: a seeded xorshift32 generator (seed must be non-zero).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        public uint state;

        public Random(uint seed) { state = seed; NextState(); }

        public static Random CreateFromIndex(uint index) => new Random(WangHash(index + 62u));

        private static uint WangHash(uint n)
        {
            n = (n ^ 61u) ^ (n >> 16);
            n *= 9u;
            n = n ^ (n >> 4);
            n *= 0x27d4eb2du;
            n = n ^ (n >> 15);
            return n == 0 ? 1u : n;
        }

        public void InitState(uint seed = 0x6E624EB7u) { state = seed; NextState(); }

        private uint NextState()
        {
            // A zero state is silently replaced with a fixed constant here, whereas Unity's Random
            // reports a zero seed as an error when collection checks are enabled.
            if (state == 0) state = 0x6E624EB7u;
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public uint NextUInt() => NextState() - 1u;
        public uint NextUInt(uint max) => (uint)(((ulong)NextState() * max) >> 32);
        public uint NextUInt(uint min, uint max) => min + NextUInt(max - min);
        public int NextInt() => (int)NextState() ^ -2147483648;
        public int NextInt(int max) => (int)(((ulong)NextState() * (uint)max) >> 32);
        public int NextInt(int min, int max) => min + (int)(((ulong)NextState() * (uint)(max - min)) >> 32);
        public bool NextBool() => (NextState() & 1) == 1;
        public float NextFloat() => math.asfloat(0x3f800000u | (NextState() >> 9)) - 1f;
        public float NextFloat(float max) => NextFloat() * max;
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;
        public float2 NextFloat2() => new float2(NextFloat(), NextFloat());
        public float3 NextFloat3() => new float3(NextFloat(), NextFloat(), NextFloat());
        public float3 NextFloat3(float3 min, float3 max) => NextFloat3() * (max - min) + min;
        public float4 NextFloat4() => new float4(NextFloat(), NextFloat(), NextFloat(), NextFloat());
        public float3 NextFloat3Direction()
        {
            float z = NextFloat() * 2f - 1f;
            float r = math.sqrt(math.max(1f - z * z, 0f));
            float phi = NextFloat() * 2f * math.PI;
            return new float3(math.cos(phi) * r, math.sin(phi) * r, z);
        }
        public quaternion NextQuaternionRotation()
        {
            float3 rnd = NextFloat3(new float3(0f), new float3(2f * math.PI, 2f * math.PI, 1f));
            float u1 = rnd.z;
            float r1 = math.sqrt(1f - u1), r2 = math.sqrt(u1);
            var q = new float4(r1 * math.sin(rnd.x), r1 * math.cos(rnd.x), r2 * math.sin(rnd.y), r2 * math.cos(rnd.y));
            // The quaternion is returned as computed. Unity's version negates it when w is
            // negative, so both give the same rotation but possibly with opposite component signs.
            return new quaternion(q);
        }
    }
}
