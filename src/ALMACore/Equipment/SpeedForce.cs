namespace ALMACore.Equipment
{
    /// <summary>
    /// One point of a rimpull or retard curve: the speed in km/h and the force the truck can give at
    /// the rim at that speed, in kg (kilogram-force, as the rimpull charts give it; the force that
    /// holds a mass m on a grade g is m * g).
    /// </summary>
    public class SpeedForce
    {
        public double Speed { get; set; }
        public double Force { get; set; }

        public SpeedForce()
        {
        }

        /// <summary>
        /// The speed is taken in km/h when speedInKph is set, otherwise in m/s.
        /// </summary>
        public SpeedForce(double speed, double force, bool speedInKph)
        {
            Speed = speedInKph ? speed : speed * 3.6;
            Force = force;
        }
    }
}
