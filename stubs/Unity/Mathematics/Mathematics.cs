// Stand-in for the Unity engine (Unity.Mathematics): only the members the game calls; not the engine.
#pragma warning disable CS8981 // lower-case type names (math, quaternion) mirror the real package
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float2({0}f, {1}f)", x, y);
    }

    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static readonly float3 zero = default;
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        public static float3 operator *(float s, float3 a) => a * s;
        public static float3 operator /(float3 a, float s) => new float3(a.x / s, a.y / s, a.z / s);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static bool3 operator <(float3 a, float s) => new bool3(a.x < s, a.y < s, a.z < s);
        public static bool3 operator >(float3 a, float s) => new bool3(a.x > s, a.y > s, a.z > s);
        public static explicit operator int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float4 a, float s) => new float4(a.x * s, a.y * s, a.z * s, a.w * s);
        public static float4 operator *(float s, float4 a) => a * s;
        public static float4 operator /(float4 a, float s) => new float4(a.x / s, a.y / s, a.z / s, a.w / s);
        public static float4 operator -(float4 a) => new float4(-a.x, -a.y, -a.z, -a.w);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "float4({0}f, {1}f, {2}f, {3}f)", x, y, z, w);
    }

    public struct int3
    {
        public int x, y, z;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => $"int3({x}, {y}, {z})";
    }

    public struct bool3
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct bool4
    {
        public bool x, y, z, w;
        public bool4(bool x, bool y, bool z, bool w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct quaternion
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        // Rotation about z, then x, then y (q = qy * qx * qz); angles in radians.
        public static quaternion Euler(float3 xyz) => Euler(xyz.x, xyz.y, xyz.z);
        public static quaternion Euler(float x, float y, float z)
        {
            float sx = MathF.Sin(0.5f * x), cx = MathF.Cos(0.5f * x);
            float sy = MathF.Sin(0.5f * y), cy = MathF.Cos(0.5f * y);
            float sz = MathF.Sin(0.5f * z), cz = MathF.Cos(0.5f * z);
            return math.mul(math.mul(new quaternion(0f, sy, 0f, cy), new quaternion(sx, 0f, 0f, cx)), new quaternion(0f, 0f, sz, cz));
        }

        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float fl = math.lengthsq(forward), ul = math.lengthsq(up);
            if (!(fl > 1e-30f) || !(ul > 1e-30f) || !float.IsFinite(fl) || !float.IsFinite(ul)) return identity;
            float3 z = forward / MathF.Sqrt(fl);
            float3 side = math.cross(up / MathF.Sqrt(ul), z);
            float sl = math.lengthsq(side);
            if (!(sl > 1e-12f)) return identity;
            float3 x = side / MathF.Sqrt(sl);
            return FromBasis(x, math.cross(z, x), z);
        }

        // Quaternion of the rotation matrix whose columns are x, y, z.
        internal static quaternion FromBasis(float3 x, float3 y, float3 z)
        {
            float m00 = x.x, m10 = x.y, m20 = x.z, m01 = y.x, m11 = y.y, m21 = y.z, m02 = z.x, m12 = z.y, m22 = z.z;
            float tr = m00 + m11 + m22;
            quaternion q;
            if (tr > 0f) { float s = MathF.Sqrt(tr + 1f) * 2f; q = new quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s); }
            else if (m00 > m11 && m00 > m22) { float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f; q = new quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
            else if (m11 > m22) { float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f; q = new quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s); }
            else { float s = MathF.Sqrt(1f + m22 - m00 - m11) * 2f; q = new quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s); }
            return math.normalize(q);
        }

        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "quaternion({0}f, {1}f, {2}f, {3}f)", value.x, value.y, value.z, value.w);
    }

    public static class math
    {
        public const float PI = 3.14159265358979323846f;
        public const float PI2 = 6.28318530717958647692f;

        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float distance(float3 a, float3 b) => length(b - a);
        // Like the real package, a zero vector gives non-finite components here; use normalizesafe to avoid that.
        public static float3 normalize(float3 v) => v * (1f / MathF.Sqrt(dot(v, v)));
        public static quaternion normalize(quaternion q) => new quaternion(q.value * (1f / MathF.Sqrt(dot(q.value, q.value))));
        public static float3 normalizesafe(float3 v, float3 defaultvalue = default)
        {
            float l = dot(v, v);
            return l > 1.175494351e-38f && float.IsFinite(l) ? v * (1f / MathF.Sqrt(l)) : defaultvalue;
        }

        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float abs(float v) => MathF.Abs(v);
        public static float3 abs(float3 v) => new float3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        public static float min(float a, float b) => a < b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float3 floor(float3 v) => new float3(MathF.Floor(v.x), MathF.Floor(v.y), MathF.Floor(v.z));
        public static float ceil(float v) => MathF.Ceiling(v);
        public static float radians(float degrees) => degrees * (PI / 180f);
        public static float sin(float x) => MathF.Sin(x);
        public static float cos(float x) => MathF.Cos(x);

        public static bool any(bool3 b) => b.x || b.y || b.z;
        public static bool all(bool3 b) => b.x && b.y && b.z;
        public static bool all(bool4 b) => b.x && b.y && b.z && b.w;
        public static bool3 isfinite(float3 v) => new bool3(float.IsFinite(v.x), float.IsFinite(v.y), float.IsFinite(v.z));
        public static bool4 isfinite(float4 v) => new bool4(float.IsFinite(v.x), float.IsFinite(v.y), float.IsFinite(v.z), float.IsFinite(v.w));

        /// <summary>
        /// This uses its own constants and mixing, not the real package's math.hash formula. Hash
        /// values therefore differ from the engine's and must not be compared with engine output.
        /// </summary>
        public static uint hash(float3 v)
        {
            uint h = (uint)BitConverter.SingleToInt32Bits(v.x) * 0x9E3779B1u;
            h = RotL(h ^ ((uint)BitConverter.SingleToInt32Bits(v.y) * 0x85EBCA77u), 13) * 5u + 0xE6546B64u;
            h = RotL(h ^ ((uint)BitConverter.SingleToInt32Bits(v.z) * 0xC2B2AE3Du), 17) * 0x27D4EB2Fu;
            return Mix(h ^ 12u);
        }
        static uint RotL(uint x, int r) => (x << r) | (x >> (32 - r));
        internal static uint Mix(uint h) { h ^= h >> 16; h *= 0x7FEB352Du; h ^= h >> 15; h *= 0x846CA68Bu; h ^= h >> 16; return h; }

        public static float3 up() => new float3(0f, 1f, 0f);
        public static float3 forward(quaternion q) => rotate(q, new float3(0f, 0f, 1f));
        public static float3 rotate(quaternion q, float3 v)
        {
            float3 u = new float3(q.value.x, q.value.y, q.value.z);
            float3 t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }
        public static quaternion inverse(quaternion q)
        {
            float4 v = q.value;
            return new quaternion(new float4(-v.x, -v.y, -v.z, v.w) / dot(v, v));
        }
        // Spherical interpolation along the shorter arc; t is not clamped.
        public static quaternion slerp(quaternion a, quaternion b, float t)
        {
            float4 p = a.value, q = b.value;
            float d = dot(p, q);
            if (d < 0f) { q = -q; d = -d; }
            if (d > 0.9995f) return normalize(new quaternion(p + t * (q - p)));
            float angle = MathF.Acos(d), s = MathF.Sin(angle);
            return new quaternion(p * (MathF.Sin((1f - t) * angle) / s) + q * (MathF.Sin(t * angle) / s));
        }
    }

    public struct Random
    {
        public uint state;
        /// <summary>
        /// Unity starts from the seed itself and checks for zero only when collection checks are
        /// on. This stub mixes the seed first, always throws on zero and adds a multiplier in Step,
        /// so no value drawn here matches the real package for the same seed.
        /// </summary>
        public Random(uint seed)
        {
            if (seed == 0) throw new ArgumentException("Random seed must be non-zero.", nameof(seed));
            state = math.Mix(seed); // bijective mix: a non-zero seed stays non-zero
            Step();
        }

        /// <summary>
        /// This uses its own index hash, unlike Unity's, so instances built from the same index
        /// also give different numbers from the real package. The fallback keeps the seed non-zero
        /// so the constructor does not throw.
        /// </summary>
        public static Random CreateFromIndex(uint index)
        {
            uint seed = math.Mix(index * 0x9E3779B9u + 0x632BE5ABu);
            return new Random(seed == 0 ? 0x6D2B79F5u : seed);
        }

        uint Step()
        {
            if (state == 0) throw new InvalidOperationException("Random used without a non-zero seed.");
            uint s = state;
            s ^= s << 13; s ^= s >> 17; s ^= s << 5;
            state = s;
            return s * 0x2C1B3C6Du; // odd multiplier spreads the low bits into the high ones
        }

        public int NextInt() => (int)Step();
        public float NextFloat() => (Step() >> 8) * (1f / 16777216f);
        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);
        public float3 NextFloat3Direction()
        {
            float z = NextFloat() * 2f - 1f, phi = NextFloat() * math.PI2, r = MathF.Sqrt(MathF.Max(0f, 1f - z * z));
            return new float3(r * MathF.Cos(phi), r * MathF.Sin(phi), z);
        }
    }
}
