namespace ALMACore.Parameters
{
    /// <summary>
    /// The settings of the haul network: the global speed limit and rolling resistance, and the
    /// rounding of read coordinates.
    /// </summary>
    public struct PropertiesHaulnet
    {
        public struct GlobalProperties
        {
            public double GlobalSpeedLimitKph;
            /// <summary>
            /// Of a segment that has none of its own, as a fraction.
            /// </summary>
            public double GlobalRollingResistance;
        }

        public struct PointsProperties
        {
            /// <summary>
            /// The decimals read coordinates are rounded to, so that a point read twice is one
            /// point.
            /// </summary>
            public int RoundDigits;
        }

        public GlobalProperties Global;
        public PointsProperties Points;

        /// <summary>
        /// The default settings, a fresh copy on each read.
        /// </summary>
        public static PropertiesHaulnet Default => new PropertiesHaulnet
        {
            Global = new GlobalProperties { GlobalSpeedLimitKph = 60, GlobalRollingResistance = 0.02 },
            Points = new PointsProperties { RoundDigits = 3 }
        };
    }
}
