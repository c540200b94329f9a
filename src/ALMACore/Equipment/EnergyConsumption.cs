using System.Collections.Generic;
using System.Linq;
using ALMACore.UiHelper;
using Newtonsoft.Json;

namespace ALMACore.Equipment
{
    /// <summary>
    /// The energy a rimpull or retard curve uses per hour as a function of its load factor, given by
    /// points kept in ascending load factor order.
    /// </summary>
    public class EnergyConsumption : IValidator
    {
        [JsonProperty("Points")]
        private EnergyByLoadFactor[] points;

        /// <summary>
        /// Keeps the points sorted by load factor; points with the same load factor keep their order.
        /// </summary>
        public EnergyConsumption(EnergyByLoadFactor[] points)
        {
            this.points = (points ?? new EnergyByLoadFactor[0]).OrderBy(p => p.LoadFactor).ToArray();
        }

        /// <summary>
        /// A new table each time: 30 per hour at idle up to 300 per hour at full load.
        /// </summary>
        public static EnergyConsumption Default => new EnergyConsumption(new[]
        {
            new EnergyByLoadFactor(0, 30),
            new EnergyByLoadFactor(1, 300)
        });

        public IEnumerable<EnergyByLoadFactor> GetPoints()
        {
            return points;
        }

        /// <summary>
        /// The energy per hour at the load factor, interpolated linearly between the points; beyond
        /// the first or last load factor that end point's energy holds. NaN when there are no points.
        /// </summary>
        public double getEnergyForLoadFactor(double loadFactor)
        {
            return Interpolation.Linear(points, p => p.LoadFactor, p => p.Energy, loadFactor);
        }

        /// <summary>
        /// Refuses a table without points, a load factor outside 0 to 1 and a negative energy.
        /// </summary>
        public (bool valid, string message) IsValid()
        {
            if (points.Length == 0)
                return (false, "The energy table has no points");
            for (int i = 0; i < points.Length; i++)
            {
                var p = points[i];
                if (!(p.LoadFactor >= 0 && p.LoadFactor <= 1))
                    return (false, $"Energy point {i + 1}: the load factor must be between 0 and 100 %");
                if (!(p.Energy >= 0) || double.IsInfinity(p.Energy))
                    return (false, $"Energy point {i + 1}: the energy must not be negative");
            }
            return (true, "All good");
        }
    }
}
