namespace ALMACore.Equipment
{
    /// <summary>
    /// The highest speed (m/s) a truck is driven at on a grade (a fraction, negative downhill).
    /// </summary>
    public class SpeedByGradePoints : SpeedByValuePoints
    {
        /// <summary>
        /// A new table each time: 40 km/h on a 10 % downgrade, 60 km/h on the flat, 25 km/h on a
        /// 10 % upgrade.
        /// </summary>
        public static SpeedByGradePoints Default
        {
            get
            {
                var table = new SpeedByGradePoints();
                table.SetPoints(new[]
                {
                    new SpeedByValue(-0.10, 40 / 3.6),
                    new SpeedByValue(0.0, 60 / 3.6),
                    new SpeedByValue(0.10, 25 / 3.6)
                });
                return table;
            }
        }

        protected override string KeyName => "grade";

        protected override bool IsKeyValid(double key)
        {
            return !double.IsNaN(key) && !double.IsInfinity(key);
        }
    }
}
