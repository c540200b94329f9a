namespace ALMACore.Equipment
{
    /// <summary>
    /// The weight on one axle in kg, with the truck empty and loaded.
    /// </summary>
    public class AxleWeight
    {
        public double Empty { get; }
        public double Loaded { get; }

        public AxleWeight(double empty, double loaded)
        {
            Empty = empty;
            Loaded = loaded;
        }
    }
}
