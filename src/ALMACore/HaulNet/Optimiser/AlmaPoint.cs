using System;
using System.Globalization;
using Newtonsoft.Json;

namespace ALMACore.HaulNet.Optimiser
{
    /// <summary>
    /// A point of the haul network. Points are equal when their coordinates are equal, so a point
    /// read twice is the same network point.
    /// </summary>
    public class AlmaPoint : IComparable<AlmaPoint>
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        [JsonConstructor]
        public AlmaPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The grade from a to b: the rise over the horizontal run, as a fraction. Zero when the two
        /// points are above one another.
        /// </summary>
        public static double GetSlope(AlmaPoint a, AlmaPoint b)
        {
            double run = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            return run == 0 ? 0 : (b.Z - a.Z) / run;
        }

        public int CompareTo(AlmaPoint other)
        {
            int c = X.CompareTo(other.X);
            if (c != 0) return c;
            c = Y.CompareTo(other.Y);
            return c != 0 ? c : Z.CompareTo(other.Z);
        }

        public override bool Equals(object obj)
        {
            return obj is AlmaPoint p && p.X == X && p.Y == Y && p.Z == Z;
        }

        public override int GetHashCode()
        {
            return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###} {1:0.###} {2:0.###})", X, Y, Z);
        }
    }
}
