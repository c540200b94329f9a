using System.Collections.Generic;
using System.Linq;
using ALMACore.HaulNet;
using ALMACore.UiHelper;
using Newtonsoft.Json;

namespace ALMACore.Equipment
{
    /// <summary>
    /// One rimpull (propulsion) or retard (braking) profile of a truck: the force the truck can give
    /// at the rim by speed, what drives it, the road type it is used on and the energy it uses.
    /// </summary>
    public class RimpullTable : IValidator
    {
        [JsonProperty]
        public string VisibleName { get; private set; }
        [JsonProperty]
        public RimpullType PropulsionType { get; private set; }
        [JsonProperty]
        public SegmentRoadType RoadType { get; private set; }
        [JsonProperty]
        public bool IsRetard { get; private set; }

        [JsonProperty("EnergyConsumption")]
        private EnergyConsumption energyConsumption;
        [JsonProperty("SpeedForcePoints")]
        private SpeedForce[] points = new SpeedForce[0];

        /// <summary>
        /// The points sorted by speed (then force, highest first), made by Prepare.
        /// </summary>
        private SpeedForce[] curve;

        public RimpullTable(string name, RimpullType type, SegmentRoadType roadType, EnergyConsumption energyConsumption, bool isRetard)
        {
            VisibleName = name;
            PropulsionType = type;
            RoadType = roadType;
            this.energyConsumption = energyConsumption;
            IsRetard = isRetard;
        }

        [JsonConstructor]
        private RimpullTable()
        {
        }

        /// <summary>
        /// A new diesel rimpull profile each time, for about 2000 kW at the rim up to 55 km/h.
        /// </summary>
        public static RimpullTable Default => WithPoints(new RimpullTable("Default", RimpullType.Diesel, SegmentRoadType.Standard, EnergyConsumption.Default, false),
            (0, 75_000), (10, 73_000), (20, 36_700), (30, 24_500), (40, 18_300), (55, 13_300));

        /// <summary>
        /// A new diesel retard profile each time, up to 55 km/h.
        /// </summary>
        public static RimpullTable DefaultRetard => WithPoints(new RimpullTable("Default", RimpullType.Diesel, SegmentRoadType.Standard, EnergyConsumption.Default, true),
            (0, 60_000), (20, 60_000), (30, 40_000), (40, 30_000), (55, 22_000));

        internal static RimpullTable WithPoints(RimpullTable table, params (double kph, double force)[] points)
        {
            table.SetSpeedForcePoints(points.Select(p => new SpeedForce(p.kph, p.force, true)).ToArray());
            return table;
        }

        public EnergyConsumption GetEnergyConsumption()
        {
            return energyConsumption;
        }

        public void SetEnergyConsumption(EnergyConsumption energyConsumption)
        {
            this.energyConsumption = energyConsumption;
        }

        public IEnumerable<SpeedForce> GetSpeedForcePoints()
        {
            return points;
        }

        /// <summary>
        /// Keeps copies of the points in the given order; the curve is prepared again when next used.
        /// </summary>
        public void SetSpeedForcePoints(SpeedForce[] newPoints)
        {
            points = newPoints.Select(p => new SpeedForce { Speed = p.Speed, Force = p.Force }).ToArray();
            curve = null;
        }

        /// <summary>
        /// Sorts the points into the curve the speed look-ups read: by speed, and at one speed the
        /// higher force first, so that a step down in force at a gear change is kept.
        /// </summary>
        public void Prepare()
        {
            curve = points.OrderBy(p => p.Speed).ThenByDescending(p => p.Force).ToArray();
        }

        private SpeedForce[] Curve
        {
            get
            {
                if (curve == null)
                    Prepare();
                return curve;
            }
        }

        /// <summary>
        /// The highest speed of the curve, in m/s; 0 without points.
        /// </summary>
        public double GetMaxSpeed()
        {
            var c = Curve;
            return c.Length == 0 ? 0 : c[c.Length - 1].Speed / 3.6;
        }

        /// <summary>
        /// The speed in m/s at which the curve, with its force scaled by share (1 for the whole
        /// curve), gives the force asked for (kg, e.g. mass * (grade + rolling resistance)): the
        /// highest speed at which it still gives at least that force, read linearly between the
        /// points. The curve's top speed when it gives that force at its top speed; 0 when it never
        /// gives it.
        /// </summary>
        public double GetSpeedForForce(double force, double share)
        {
            var c = Curve;
            int last = c.Length - 1;
            for (int i = last; i >= 0; i--)
            {
                double f0 = c[i].Force * share;
                if (f0 < force)
                    continue;
                if (i == last)
                    return c[i].Speed / 3.6;
                double f1 = c[i + 1].Force * share;
                double v = c[i].Speed + (c[i + 1].Speed - c[i].Speed) * (f0 - force) / (f0 - f1);
                return v / 3.6;
            }
            return 0;
        }

        /// <summary>
        /// The force (kg) the whole curve gives at the speed (m/s), read linearly between the
        /// points; beyond either end that end point's force.
        /// </summary>
        public double GetForceForSpeed(double speed)
        {
            return Interpolation.Linear(Curve, p => p.Speed, p => p.Force, speed * 3.6);
        }

        /// <summary>
        /// Refuses a curve of fewer than two points, a negative speed or force, a curve that gives no
        /// force or reaches no speed, and a missing or invalid energy table.
        /// </summary>
        public (bool valid, string message) IsValid()
        {
            if (points.Length < 2)
                return (false, "The curve needs at least two points");
            for (int i = 0; i < points.Length; i++)
            {
                var p = points[i];
                if (!(p.Speed >= 0) || !(p.Force >= 0) || double.IsInfinity(p.Speed) || double.IsInfinity(p.Force))
                    return (false, $"Point {i + 1}: speed and force must not be negative");
            }
            if (!points.Any(p => p.Force > 0))
                return (false, "The curve gives no force");
            if (!points.Any(p => p.Speed > 0))
                return (false, "The curve has no speed above zero");
            if (energyConsumption == null)
                return (false, "The profile has no energy table");
            return energyConsumption.IsValid();
        }
    }
}
