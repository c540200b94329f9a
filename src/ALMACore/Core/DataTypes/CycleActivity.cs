namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// One leg of a haul cycle, loaded or empty: how long each of its steps takes.
    /// </summary>
    public class CycleActivity
    {
        public TimeSeries Duration { get; }

        public CycleActivity(TimeSeries duration)
        {
            Duration = duration;
        }
    }
}
