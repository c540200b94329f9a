namespace ALMACore.Equipment
{
    /// <summary>
    /// One point of a speed table: a key (a grade as a fraction, or a deflection angle in degrees)
    /// and the speed allowed there, in m/s.
    /// </summary>
    public class SpeedByValue
    {
        public double KeyValue { get; }
        public double Speed { get; }

        public SpeedByValue(double keyValue, double speed)
        {
            KeyValue = keyValue;
            Speed = speed;
        }
    }
}
