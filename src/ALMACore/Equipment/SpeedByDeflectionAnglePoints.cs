namespace ALMACore.Equipment
{
    /// <summary>
    /// The highest speed (m/s) a truck takes a change of direction at, by the deflection angle in
    /// degrees between the two segments (0 straight on, 180 a full turn back).
    /// </summary>
    public class SpeedByDeflectionAnglePoints : SpeedByValuePoints
    {
        /// <summary>
        /// A new table each time: 60 km/h straight on down to 10 km/h for a full turn back.
        /// </summary>
        public static SpeedByDeflectionAnglePoints Default
        {
            get
            {
                var table = new SpeedByDeflectionAnglePoints();
                table.SetPoints(new[]
                {
                    new SpeedByValue(0, 60 / 3.6),
                    new SpeedByValue(45, 40 / 3.6),
                    new SpeedByValue(90, 20 / 3.6),
                    new SpeedByValue(180, 10 / 3.6)
                });
                return table;
            }
        }

        protected override string KeyName => "angle";

        protected override bool IsKeyValid(double key)
        {
            return key >= 0 && key <= 180;
        }
    }
}
