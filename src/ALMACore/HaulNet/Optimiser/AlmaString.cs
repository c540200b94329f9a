using System;
using System.Linq;

namespace ALMACore.HaulNet.Optimiser
{
    /// <summary>
    /// The points of one network segment, in the order of its key.
    /// </summary>
    public class AlmaString
    {
        public AlmaPoint[] Points { get; set; }

        public AlmaString(params AlmaPoint[] points)
        {
            Points = points;
        }

        /// <summary>
        /// The corner of the lowest coordinates and the corner of the highest ones.
        /// </summary>
        public (AlmaPoint min, AlmaPoint max) GetBounds()
        {
            return (new AlmaPoint(Points.Min(p => p.X), Points.Min(p => p.Y), Points.Min(p => p.Z)),
                new AlmaPoint(Points.Max(p => p.X), Points.Max(p => p.Y), Points.Max(p => p.Z)));
        }

        /// <summary>
        /// The grade from a to b (rise over horizontal run, a fraction) and the length of the
        /// straight line between them.
        /// </summary>
        public static void ComputeSlopeAndDistances(AlmaPoint a, AlmaPoint b, out double slope, out double distance)
        {
            slope = AlmaPoint.GetSlope(a, b);
            distance = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y) + (b.Z - a.Z) * (b.Z - a.Z));
        }
    }
}
