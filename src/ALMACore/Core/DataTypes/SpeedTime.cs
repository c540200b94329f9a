using ALMACore.HaulNet.Optimiser;

namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// How a truck drives one step of a route: where the step's segment starts, the step's length
    /// in metres, the time it takes in seconds and the speed (m/s) at its end, with the share of the
    /// rimpull or retard curve it uses.
    /// </summary>
    public class SpeedTime
    {
        public AlmaPoint SegmentStartPoint { get; }
        public double Distance { get; }
        public TimeSeries Time { get; }
        public SpeedState Speed { get; }

        public SpeedTime(AlmaPoint segmentStartPoint, double distance, TimeSeries time, SpeedState speed)
        {
            SegmentStartPoint = segmentStartPoint;
            Distance = distance;
            Time = time;
            Speed = speed;
        }

        /// <summary>
        /// The speed and whether the truck drives (propulsion) or holds back (braking) to reach it.
        /// </summary>
        public class SpeedState
        {
            public bool IsPropulsion { get; }
            public LoadFactors LoadFactor { get; }
            public SpeedValues SpeedData { get; }

            public SpeedState(bool isPropulsion, LoadFactors loadFactor, SpeedValues speedData)
            {
                IsPropulsion = isPropulsion;
                LoadFactor = loadFactor;
                SpeedData = speedData;
            }
        }

        /// <summary>
        /// The shares (0 to 1) of the rimpull and of the retard curve used.
        /// </summary>
        public class LoadFactors
        {
            public double[] LoadFactorPropulsion { get; }
            public double[] LoadFactorBraking { get; }

            public LoadFactors(double[] loadFactorPropulsion, double[] loadFactorBraking)
            {
                LoadFactorPropulsion = loadFactorPropulsion;
                LoadFactorBraking = loadFactorBraking;
            }
        }

        /// <summary>
        /// Speeds in m/s.
        /// </summary>
        public class SpeedValues
        {
            public double[] Speed { get; }

            public SpeedValues(params double[] speed)
            {
                Speed = speed;
            }
        }
    }
}
