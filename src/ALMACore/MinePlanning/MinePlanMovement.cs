using System;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.MinePlanning
{
    /// <summary>
    /// One movement of a mine plan: dry tonnes hauled from a source location to a destination
    /// location between two dates, under the restriction flags that apply to its trips.
    /// </summary>
    public class MinePlanMovement
    {
        public string Source { get; set; }
        public string Destination { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public double DryTonnes { get; set; }
        public HaulSegmentFlagList Flags { get; set; } = new HaulSegmentFlagList();
    }
}
