namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// Durations in seconds, one per part of an activity; their sum is the whole duration.
    /// </summary>
    public class TimeSeries
    {
        public double[] Times { get; }

        public TimeSeries(params double[] times)
        {
            Times = times ?? new double[0];
        }
    }
}
