using System.Collections.Generic;
using System.Linq;
using ALMACore.UiHelper;
using Newtonsoft.Json;

namespace ALMACore.Equipment
{
    /// <summary>
    /// A speed limit as a function of a key, given by points kept in ascending key order and
    /// interpolated linearly between them.
    /// </summary>
    public abstract class SpeedByValuePoints : IValidator
    {
        [JsonProperty("Points")]
        private SpeedByValue[] points = new SpeedByValue[0];

        public IEnumerable<SpeedByValue> GetPoints()
        {
            return points;
        }

        /// <summary>
        /// Keeps the points sorted by key; points with the same key keep their order.
        /// </summary>
        public void SetPoints(SpeedByValue[] newPoints)
        {
            points = newPoints.OrderBy(p => p.KeyValue).ToArray();
        }

        /// <summary>
        /// The speed in m/s at the key, interpolated linearly between the points; beyond the first or
        /// last key that end point's speed holds. NaN when there are no points.
        /// </summary>
        public double interpolateSpeed(double key)
        {
            return Interpolation.Linear(points, p => p.KeyValue, p => p.Speed, key);
        }

        /// <summary>
        /// Refuses a table without points, two points on the same key, a key the table cannot hold
        /// and a speed that is not above zero.
        /// </summary>
        public (bool valid, string message) IsValid()
        {
            if (points.Length == 0)
                return (false, "The table has no points");
            for (int i = 0; i < points.Length; i++)
            {
                var p = points[i];
                if (!IsKeyValid(p.KeyValue))
                    return (false, $"Point {i + 1}: {KeyName} {p.KeyValue} is out of range");
                if (!(p.Speed > 0) || double.IsInfinity(p.Speed))
                    return (false, $"Point {i + 1}: the speed must be above zero");
                if (i > 0 && p.KeyValue == points[i - 1].KeyValue)
                    return (false, $"Point {i + 1}: {KeyName} {p.KeyValue} is given twice");
            }
            return (true, "All good");
        }

        protected abstract string KeyName { get; }

        protected abstract bool IsKeyValid(double key);
    }
}
