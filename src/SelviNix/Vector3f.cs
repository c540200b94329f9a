using System;
using System.Globalization;
using DelaunatorSharp;
using Newtonsoft.Json;

namespace SelviNix
{
    /// <summary>
    /// A point of a surface in single precision. It is also a triangulation input point, which
    /// uses X and Y only. Two points are equal when their coordinates are.
    /// </summary>
    public struct Vector3f : IPoint, IEquatable<Vector3f>
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Start values for bounds: Max is the largest point and Min the smallest, so any vertex
        /// narrows them.
        /// </summary>
        public static Vector3f Max => new Vector3f(float.MaxValue, float.MaxValue, float.MaxValue);
        public static Vector3f Min => new Vector3f(float.MinValue, float.MinValue, float.MinValue);

        double IPoint.X { get => X; set => X = (float)value; }
        double IPoint.Y { get => Y; set => Y = (float)value; }

        [JsonIgnore]
        public Vector2f ToVector2 => new Vector2f(X, Y);

        [JsonIgnore]
        public float Length2D => (float)Math.Sqrt(X * X + Y * Y);

        public static Vector3f operator +(Vector3f a, Vector3f b) => new Vector3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3f operator -(Vector3f a, Vector3f b) => new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3f operator *(Vector3f a, float s) => new Vector3f(a.X * s, a.Y * s, a.Z * s);

        public string ToCsv()
        {
            return X.ToString("R", CultureInfo.InvariantCulture) + "," + Y.ToString("R", CultureInfo.InvariantCulture) + "," + Z.ToString("R", CultureInfo.InvariantCulture);
        }

        public static Vector3f Parse(string x, string y, string z)
        {
            return new Vector3f(float.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture),
                float.Parse(y, NumberStyles.Float, CultureInfo.InvariantCulture),
                float.Parse(z, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        public bool Equals(Vector3f other) => X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => obj is Vector3f other && Equals(other);

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = X.GetHashCode();
                hash = hash * 397 ^ Y.GetHashCode();
                return hash * 397 ^ Z.GetHashCode();
            }
        }

        public override string ToString() => ToCsv();
    }

    /// <summary>
    /// A point in plan (XY).
    /// </summary>
    public struct Vector2f
    {
        public float X;
        public float Y;

        public Vector2f(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// The squared distance between two points.
        /// </summary>
        public static float LenthSquared(Vector2f a, Vector2f b)
        {
            float dx = a.X - b.X, dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }
    }
}
