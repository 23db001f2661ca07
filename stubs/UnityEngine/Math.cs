// Stands in for the Unity engine (UnityEngine.CoreModule): the math types that the scripts and the example host use.
using System;
using System.Globalization;

namespace UnityEngine
{
    public record struct Vector2(float x, float y)
    {
        public float magnitude => MathF.Sqrt(x * x + y * y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector2(Vector2Int v) => new(v.x, v.y);
    }

    public record struct Vector2Int(int x, int y)
    {
        public static Vector2Int zero => new(0, 0);
        public static Vector2Int one => new(1, 1);
        public static Vector2Int up => new(0, 1);
        public static Vector2Int down => new(0, -1);
        public static Vector2Int left => new(-1, 0);
        public static Vector2Int right => new(1, 0);

        public float magnitude => MathF.Sqrt(x * x + y * y);

        public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new(a.x + b.x, a.y + b.y);
        public static Vector2Int operator -(Vector2Int a, Vector2Int b) => new(a.x - b.x, a.y - b.y);
        public static Vector2Int operator -(Vector2Int v) => new(-v.x, -v.y);
        public static explicit operator Vector3Int(Vector2Int v) => new(v.x, v.y, 0);
        public override string ToString() => $"({x}, {y})";
    }

    /// <summary>
    /// == compares exactly here, as a record struct, unlike Unity, where Vector3 == counts vectors
    /// closer than about 1e-5 as equal.
    /// </summary>
    public record struct Vector3(float x, float y, float z)
    {
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0.0f ? this * (1.0f / magnitude) : new();

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, float d) => new(v.x * d, v.y * d, v.z * d);
        public static implicit operator Vector3(Vector3Int v) => new(v.x, v.y, v.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public record struct Vector3Int(int x, int y, int z);

    public record struct BoundsInt(int xMin, int yMin, int xMax, int yMax);

    /// <summary>
    /// A rotation kept as its Euler angles, each in [0, 360): the scripts only turn round z and read the angle back.
    /// </summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles { get; private set; }

        public static Quaternion Euler(Vector3 euler) => new() { eulerAngles = new(Wrap(euler.x), Wrap(euler.y), Wrap(euler.z)) };

        private static float Wrap(float angle)
        {
            angle %= 360.0f;
            if (angle < 0.0f)
            {
                angle += 360.0f;
            }
            return angle == 360.0f ? 0.0f : angle;
        }
    }

    public struct Rect
    {
        public float xMin { get; set; }
        public float yMin { get; set; }
        public float xMax { get; set; }
        public float yMax { get; set; }
        public float width => xMax - xMin;
        public float height => yMax - yMin;

        public Vector2 min
        {
            get => new(xMin, yMin);
            set { xMin = value.x; yMin = value.y; }
        }

        public Vector2 max
        {
            get => new(xMax, yMax);
            set { xMax = value.x; yMax = value.y; }
        }
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color white => new(1.0f, 1.0f, 1.0f, 1.0f);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        /// <summary>
        /// Math.Clamp throws an ArgumentException when min is above max, unlike Unity's
        /// Mathf.Clamp, which never throws.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    }

    public record struct Keyframe(float time, float value);

    /// <summary>
    /// A curve through its keyframes, in order of time: linear between two keys, the end values held outside them.
    /// </summary>
    public class AnimationCurve
    {
        protected Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Keys made from a time and a value alone are joined by straight lines here, unlike Unity,
        /// which uses Hermite segments with their zero tangents and so eases in and out of each
        /// key.
        /// </summary>
        public float Evaluate(float time)
        {
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe from = keys[i - 1], to = keys[i];
                    return from.value + (to.value - from.value) * (time - from.time) / (to.time - from.time);
                }
            }
            return keys[^1].value;
        }
    }
}
