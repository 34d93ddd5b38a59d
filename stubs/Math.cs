// A plain stand-in for Unity 6's maths: vectors, quaternions, Mathf, colours, Random, Bounds,
// AnimationCurve and Gradient.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new(0f, 0f);
        public static Vector2 up => new(0f, 1f);
        public static Vector2 down => new(0f, -1f);
        public static Vector2 left => new(-1f, 0f);
        public static Vector2 right => new(1f, 0f);

        public float magnitude => MathF.Sqrt(x * x + y * y);

        /// <summary>
        /// The unit vector, or zero when the vector is (nearly) zero.
        /// </summary>
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public void Normalize() => this = normalized;

        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

        public static float Dot(Vector2 lhs, Vector2 rhs) => lhs.x * rhs.x + lhs.y * rhs.y;

        /// <summary>
        /// Degrees from one direction to the other, counter-clockwise positive, in [-180, 180].
        /// </summary>
        public static float SignedAngle(Vector2 from, Vector2 to) =>
            Mathf.Atan2(from.x * to.y - from.y * to.x, Dot(from, to)) * Mathf.Rad2Deg;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
        public static bool operator ==(Vector2 lhs, Vector2 rhs) => Dot(lhs - rhs, lhs - rhs) < 1e-10f;
        public static bool operator !=(Vector2 lhs, Vector2 rhs) => !(lhs == rhs);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2})");
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 down => new(0f, -1f, 0f);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        /// <summary>
        /// The unit vector, or zero when the vector is (nearly) zero.
        /// </summary>
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var diff = target - current;
            var dist = diff.magnitude;
            return dist <= maxDistanceDelta || dist == 0f ? target : current + diff * (maxDistanceDelta / dist);
        }

        internal static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;

        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            var d = lhs - rhs;
            return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f;
        }

        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        internal float x, y, z, w;

        internal Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        /// <summary>
        /// Degrees about z, then x, then y, as Unity applies them.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            static (float s, float c) Half(float deg) => ((float)Math.Sin(deg * Math.PI / 360), (float)Math.Cos(deg * Math.PI / 360));
            var (sx, cx) = Half(x);
            var (sy, cy) = Half(y);
            var (sz, cz) = Half(z);
            return Mul(Mul(new Quaternion(0f, sy, 0f, cy), new Quaternion(sx, 0f, 0f, cx)), new Quaternion(0f, 0f, sz, cz));
        }

        /// <summary>
        /// Degrees in [0, 360) that Euler turns back into this rotation.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                static float Wrap(double rad) => (float)(rad * 180 / Math.PI % 360 + 360) % 360f;
                var ex = Math.Asin(Math.Clamp(-2.0 * (y * z - w * x), -1, 1));
                var ey = Math.Atan2(2.0 * (x * z + w * y), 1 - 2.0 * (x * x + y * y));
                var ez = Math.Atan2(2.0 * (x * y + w * z), 1 - 2.0 * (x * x + z * z));
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
        }

        /// <summary>
        /// Unity's a * b: b's rotation, then a's.
        /// </summary>
        internal static Quaternion Mul(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        internal static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            var q = new Vector3(rotation.x, rotation.y, rotation.z);
            var t = 2f * Cross(q, point);
            return point + rotation.w * t + Cross(q, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) =>
            new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public struct Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        internal const float Rad2Deg = 180f / MathF.PI;

        public static float Abs(float f) => Math.Abs(f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Round(float f) => MathF.Round(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Exp(float power) => MathF.Exp(power);
        public static float Log(float f) => MathF.Log(f);
        public static float Log10(float f) => MathF.Log10(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        internal static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

        /// <summary>
        /// Goes from 0 up to length and back down as t grows.
        /// </summary>
        public static float PingPong(float t, float length)
        {
            var r = t - MathF.Floor(t / (length * 2f)) * length * 2f;
            return length - Math.Abs(r - length);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new(1f, 0f, 0f, 1f);
        public static Color green => new(0f, 1f, 0f, 1f);
        public static Color blue => new(0f, 0f, 1f, 1f);
        public static Color white => new(1f, 1f, 1f, 1f);
        public static Color magenta => new(1f, 0f, 1f, 1f);
        public static Color yellow => new(1f, 0.92156863f, 0.015686275f, 1f);
        public static Color gray2 => new(0.2f, 0.2f, 0.2f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static implicit operator Color32(Color c)
        {
            static byte Byte(float v) => (byte)MathF.Round(Mathf.Clamp01(v) * 255f);
            // Unity's Color32 also has an alpha byte; this one has none, so c.a is dropped.
            return new Color32 { r = Byte(c.r), g = Byte(c.g), b = Byte(c.b) };
        }

        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    public struct Color32
    {
        public byte r, g, b;
    }

    public static class Random
    {
        private static readonly System.Random _rng = new();

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * (float)(_rng.Next(int.MaxValue) / (double)(int.MaxValue - 1));

        public static int Range(int minInclusive, int maxExclusive) => _rng.Next(minInclusive, maxExclusive);
    }

    public struct Bounds
    {
        private readonly Vector3 _center, _extents;

        internal Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 min => _center - _extents;
        public Vector3 max => _center + _extents;
    }

    public class AnimationCurve
    {
        private readonly (float time, float value, float inTangent, float outTangent)[] _keys;

        /// <summary>Host: a curve through keys (in time order) with their slopes on each side.</summary>
        internal AnimationCurve(params (float time, float value, float inTangent, float outTangent)[] keys)
        {
            _keys = keys;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new((timeStart, valueStart, 0f, 0f), (timeEnd, valueEnd, 0f, 0f));

        /// <summary>
        /// Hermite interpolation between the keys around time, clamped to the end keys.
        /// </summary>
        public float Evaluate(float time)
        {
            if (_keys.Length == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            for (int i = 1; i < _keys.Length; i++)
            {
                var (k0, k1) = (_keys[i - 1], _keys[i]);
                if (time > k1.time) continue;
                float dt = k1.time - k0.time, s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                    + (3f * s2 - 2f * s3) * k1.value + (s3 - s2) * dt * k1.inTangent;
            }
            return _keys[^1].value;
        }
    }

    public class Gradient
    {
        private readonly (float time, Color color)[] _keys;

        /// <summary>Host: a gradient through colour keys in time order.</summary>
        internal Gradient(params (float time, Color color)[] keys)
        {
            _keys = keys;
        }

        /// <summary>
        /// Blends the keys around time linearly, clamped to the end keys.
        /// </summary>
        public Color Evaluate(float time)
        {
            if (time <= _keys[0].time) return _keys[0].color;
            for (int i = 1; i < _keys.Length; i++)
                if (time <= _keys[i].time)
                    return Color.Lerp(_keys[i - 1].color, _keys[i].color, Mathf.InverseLerp(_keys[i - 1].time, _keys[i].time, time));
            return _keys[^1].color;
        }
    }
}
