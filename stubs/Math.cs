// A plain stand-in for the Unity engine's maths types, with only the members that src/ calls.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => default;

        public Vector3 normalized
        {
            get
            {
                float length = MathF.Sqrt(x * x + y * y + z * z);
                // Unity returns zero for any length below a small epsilon (1e-5); this stub
                // returns zero only at length exactly 0.
                return length > 0 ? this / length : zero;
            }
        }

        public void Normalize() { this = normalized; }

        /// <summary>
        /// t is clamped to [0, 1].
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public float magnitude => MathF.Sqrt(x * x + y * y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black => new Color(0, 0, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);
        /// <summary>
        /// Unity's yellow is (1, 0.92, 0.016, 1); this stub uses (1, 1, 0, 1).
        /// </summary>
        public static Color yellow => new Color(1, 1, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);

        /// <summary>
        /// t is clamped to [0, 1].
        /// </summary>
        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
                             from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Cos(float radians) => MathF.Cos(radians);
        public static float Sin(float radians) => MathF.Sin(radians);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public static class Random
    {
        private static readonly System.Random s_Generator = new System.Random();

        /// <summary>
        /// This can return min but never max, whereas Unity's float Range includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)s_Generator.NextDouble() * (max - min);

        /// <summary>
        /// max is excluded.
        /// </summary>
        public static int Range(int min, int max) => s_Generator.Next(min, max);
    }
}
