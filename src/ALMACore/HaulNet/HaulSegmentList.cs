using System.Collections.Generic;

namespace ALMACore.HaulNet
{
    /// <summary>
    /// A list of haul segments.
    /// </summary>
    public class HaulSegmentList : List<HaulSegment>
    {
    }
}
