// Stand-in for the Unity engine's value types and Mathf: plain structs with only the members
// that the game's scripts and the example call. Not Unity's code.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
        public static Vector2 operator /(Vector2 a, float f) => new Vector2(a.x / f, a.y / f);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object o) => o is Vector2 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode();
        public override string ToString() => "(" + x.ToString("F2") + ", " + y.ToString("F2") + ")";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        public override string ToString() => "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")";
    }

    /// <summary>Holds Euler angles in degrees; eulerAngles come back in [0, 360).</summary>
    public struct Quaternion
    {
        private Vector3 m_v3Euler;
        public static Quaternion identity => new Quaternion();
        /// <summary>
        /// Keeps the angles as given and only wraps them on read, so Euler(100, 0, 0) reads back as
        /// (100, 0, 0), while Unity stores a real rotation and can return an equivalent triple such
        /// as (80, 180, 180).
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { m_v3Euler = new Vector3(x, y, z) };
        public static Quaternion Euler(Vector3 v) => Euler(v.x, v.y, v.z);
        public Vector3 eulerAngles
        {
            get { return new Vector3(Wrap(m_v3Euler.x), Wrap(m_v3Euler.y), Wrap(m_v3Euler.z)); }
            set { m_v3Euler = value; }
        }
        private static float Wrap(float f)
        {
            f %= 360f;
            if (f < 0) f += 360f;
            return f >= 360f ? 0 : f;
        }
        public override string ToString() => eulerAngles.ToString();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
        public static Color operator +(Color c, Color d) => new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a);
        /// <summary>
        /// Tests each channel within 1e-5, while Unity compares the four-channel distance: channels
        /// each off by 0.9e-5 are equal here but about 1.8e-5 apart in Unity.
        /// </summary>
        public static bool operator ==(Color c, Color d) => Math.Abs(c.r - d.r) < 1e-5f && Math.Abs(c.g - d.g) < 1e-5f && Math.Abs(c.b - d.b) < 1e-5f && Math.Abs(c.a - d.a) < 1e-5f;
        public static bool operator !=(Color c, Color d) => !(c == d);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override bool Equals(object o) => o is Color c && this == c;
        public override int GetHashCode() => r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode();
        public override string ToString() => "RGBA(" + r.ToString("F3") + ", " + g.ToString("F3") + ", " + b.ToString("F3") + ", " + a.ToString("F3") + ")";
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color32(Color c) => new Color32(To(c.r), To(c.g), To(c.b), To(c.a));
        private static byte To(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        /// <summary>
        /// Prints the floats in their default format, whereas Unity formats each with two decimals.
        /// </summary>
        public override string ToString() => "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")";
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180.0 / Math.PI);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float f, float min, float max) => f < min ? min : (f > max ? max : f);
        public static int Clamp(int i, int min, int max) => i < min ? min : (i > max ? max : i);
        public static float Clamp01(float f) => Clamp(f, 0f, 1f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);

        /// <summary>Smooth value noise in [0, 1] over a lattice of hashed gradients.</summary>
        public static float PerlinNoise(float x, float y)
        {
            // Uses its own hash for the gradients, so values differ from Unity's PerlinNoise at
            // the same point. At integer coordinates every corner term is zero and the result is
            // 0.5. The result is clamped to [0, 1], where Unity's can stray slightly outside.
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            float u = Fade(fx), v = Fade(fy);
            float n00 = Grad(x0, y0, fx, fy), n10 = Grad(x0 + 1, y0, fx - 1, fy);
            float n01 = Grad(x0, y0 + 1, fx, fy - 1), n11 = Grad(x0 + 1, y0 + 1, fx - 1, fy - 1);
            float nx0 = n00 + u * (n10 - n00), nx1 = n01 + u * (n11 - n01);
            return Clamp01((nx0 + v * (nx1 - nx0)) * 0.7f + 0.5f);
        }
        private static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
        private static float Grad(int ix, int iy, float dx, float dy)
        {
            uint h = (uint)(ix * 374761393 + iy * 668265263);
            h = (h ^ (h >> 13)) * 1274126177;
            double fAngle = (h & 0xffff) / 65536.0 * 2 * Math.PI;
            return (float)(Math.Cos(fAngle) * dx + Math.Sin(fAngle) * dy);
        }
    }
}
