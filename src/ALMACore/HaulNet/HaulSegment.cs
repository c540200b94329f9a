using System.Collections.Generic;
using ALMACore.Equipment;
using ALMACore.HaulNet.Optimiser;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.HaulNet
{
    /// <summary>
    /// A haul segment as a file gives it: its original id and names, its string of points and its
    /// properties.
    /// </summary>
    public class HaulSegment
    {
        public string OriginalID { get; set; }
        public string OriginalName { get; set; }
        public string GroupName { get; set; }
        public string GeneratedBy { get; set; }
        public List<AlmaPoint> Points { get; set; } = new List<AlmaPoint>();
        public SegmentRoadType RoadType { get; set; }
        /// <summary>
        /// As a fraction; null when the file gives none, so the network default applies.
        /// </summary>
        public double? RollingResistance { get; set; }
        public HaulSegmentFlagList Flags { get; set; } = new HaulSegmentFlagList();

        public HaulSegmentFlagList GetFlags()
        {
            return Flags;
        }

        public SegmentRoadType GetRoadType()
        {
            return RoadType;
        }

        /// <summary>
        /// The road type a propulsion type runs on: electric drive on trolley roads, the others on
        /// standard roads.
        /// </summary>
        public static SegmentRoadType GetRoadType(RimpullType type)
        {
            return type == RimpullType.Electric ? SegmentRoadType.Trolley : SegmentRoadType.Standard;
        }
    }
}
