namespace ALMACore.Equipment
{
    /// <summary>
    /// One point of an energy table: the load factor (0 to 1, the share of the curve's force in
    /// use) and the energy used per hour at it (litres of fuel, or kWh, per hour).
    /// </summary>
    public class EnergyByLoadFactor
    {
        public double LoadFactor { get; }
        public double Energy { get; }

        public EnergyByLoadFactor(double loadFactor, double energy)
        {
            LoadFactor = loadFactor;
            Energy = energy;
        }
    }
}
