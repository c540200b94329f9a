using System.Collections.Generic;
using ALMACore.HaulNet;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.HaulNet.Optimiser
{
    /// <summary>
    /// A copy of the network's contents for the tables and trees; the dictionaries are keyed by
    /// AlmaNet.GetKeyPairCode.
    /// </summary>
    public class ReadOnlyAlmaNet
    {
        public List<AlmaJunction> AllJunctions { get; set; } = new List<AlmaJunction>();
        public List<AlmaString> AllStrings { get; set; } = new List<AlmaString>();
        public List<HaulSegmentRestrictionFlag> GlobalFlagList { get; set; } = new List<HaulSegmentRestrictionFlag>();
        public List<HaulSegmentPropulsionOption> GlobalPropulsionOptions { get; set; } = new List<HaulSegmentPropulsionOption>();
        public Dictionary<(AlmaPoint, AlmaPoint), AlmaNet.AlmaSegmentName> Names { get; set; } = new Dictionary<(AlmaPoint, AlmaPoint), AlmaNet.AlmaSegmentName>();
        public Dictionary<(AlmaPoint, AlmaPoint), HaulSegmentFlagList> SegmentFlags { get; set; } = new Dictionary<(AlmaPoint, AlmaPoint), HaulSegmentFlagList>();
        public Dictionary<(AlmaPoint, AlmaPoint), HaulSegmentPropulsionOption> SegmentPropulsionOptions { get; set; } = new Dictionary<(AlmaPoint, AlmaPoint), HaulSegmentPropulsionOption>();
        public Dictionary<(AlmaPoint, AlmaPoint), SegmentRoadType> RoadTypes { get; set; } = new Dictionary<(AlmaPoint, AlmaPoint), SegmentRoadType>();
        public Dictionary<(AlmaPoint, AlmaPoint), double> RollingResistance { get; set; } = new Dictionary<(AlmaPoint, AlmaPoint), double>();
        public Dictionary<(AlmaPoint, AlmaPoint), AlmaString> StringLookup { get; set; } = new Dictionary<(AlmaPoint, AlmaPoint), AlmaString>();

        /// <summary>
        /// The names of the segment, or the default names when it has none.
        /// </summary>
        public AlmaNet.AlmaSegmentName GetAlmaSegmentName((AlmaPoint, AlmaPoint) segment)
        {
            return Names.TryGetValue(AlmaNet.GetKeyPairCode(segment.Item1, segment.Item2), out var name) ? name : AlmaNet.AlmaSegmentName.Default;
        }

        /// <summary>
        /// The segment's rolling resistance as a fraction, 0 when it is unknown.
        /// </summary>
        public double GetAlmaSegmentRollingResistance((AlmaPoint, AlmaPoint) segment)
        {
            return RollingResistance.TryGetValue(AlmaNet.GetKeyPairCode(segment.Item1, segment.Item2), out var rr) ? rr : 0.0;
        }

        /// <summary>
        /// The segment's road type, Standard when it is unknown.
        /// </summary>
        public SegmentRoadType GetAlmaSegmentRoadTypes((AlmaPoint, AlmaPoint) segment)
        {
            return RoadTypes.TryGetValue(AlmaNet.GetKeyPairCode(segment.Item1, segment.Item2), out var type) ? type : SegmentRoadType.Standard;
        }
    }
}
