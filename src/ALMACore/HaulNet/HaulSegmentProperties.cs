using System;
using System.Collections.Generic;
using System.Linq;

namespace ALMACore.HaulNet
{
    /// <summary>
    /// The properties a haul segment carries besides its points: restriction flags, road type flags
    /// and propulsion options.
    /// </summary>
    public static class HaulSegmentProperties
    {
        /// <summary>
        /// The legs of a cycle a restriction flag is about: the empty leg, the loaded leg, both legs,
        /// or no restriction at all.
        /// </summary>
        public enum HaulSegmentGeneralAccessFlagType
        {
            Empty,
            Loaded,
            Both,
            FullAccess
        }

        /// <summary>
        /// A named restriction flag. The network keeps a global list of them, each with its own
        /// GlobalIndex, and each segment carries the ones set on it. Two flags are equal when name,
        /// type and index are equal.
        /// </summary>
        public class HaulSegmentRestrictionFlag
        {
            public string FlagName { get; set; }
            public HaulSegmentGeneralAccessFlagType FlagType { get; set; }
            public int GlobalIndex { get; set; }

            /// <summary>
            /// A template whose FlagName is the prefix of the flag columns in a segments CSV file:
            /// a column "FLAG_Wet" holds the flag "Wet". A fresh copy on each read.
            /// </summary>
            public static HaulSegmentRestrictionFlag FlagPrefix => new HaulSegmentRestrictionFlag
            {
                FlagName = "FLAG_",
                FlagType = HaulSegmentGeneralAccessFlagType.FullAccess,
                GlobalIndex = -1
            };

            public HaulSegmentRestrictionFlag Clone()
            {
                return new HaulSegmentRestrictionFlag { FlagName = FlagName, FlagType = FlagType, GlobalIndex = GlobalIndex };
            }

            public override bool Equals(object obj)
            {
                return obj is HaulSegmentRestrictionFlag f
                    && f.FlagName == FlagName
                    && f.FlagType == FlagType
                    && f.GlobalIndex == GlobalIndex;
            }

            public override int GetHashCode()
            {
                return ((FlagName ?? "").GetHashCode() * 31 + (int)FlagType) * 31 + GlobalIndex;
            }

            public override string ToString()
            {
                return FlagName;
            }
        }

        /// <summary>
        /// The restriction flags of a segment or of a trip.
        /// </summary>
        public class HaulSegmentFlagList : List<HaulSegmentRestrictionFlag>
        {
            public HaulSegmentFlagList()
            {
            }

            public HaulSegmentFlagList(IEnumerable<HaulSegmentRestrictionFlag> flags) : base(flags ?? Enumerable.Empty<HaulSegmentRestrictionFlag>())
            {
            }

            public List<HaulSegmentRestrictionFlag> GetFlags()
            {
                return this;
            }

            public bool HasFlag(HaulSegmentRestrictionFlag flag)
            {
                return Contains(flag);
            }

            /// <summary>
            /// Whether a flag of that name is in the list, ignoring case.
            /// </summary>
            public bool HasFlag(string flagName)
            {
                return this.Any(f => string.Equals(f.FlagName, flagName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// A road type flag: in a segments CSV file, a column named FlagPrefix + a road type name
        /// ("ROAD_Trolley") marks with a true value the segments of that road type.
        /// </summary>
        public class HaulSegmentRoadTypeFlag
        {
            public string FlagName { get; set; }
            public SegmentRoadType RoadType { get; set; }

            /// <summary>
            /// A template whose FlagName is the prefix of the road type columns. A fresh copy on each
            /// read.
            /// </summary>
            public static HaulSegmentRoadTypeFlag FlagPrefix => new HaulSegmentRoadTypeFlag { FlagName = "ROAD_", RoadType = SegmentRoadType.Standard };
        }

        /// <summary>
        /// How trucks are driven on a segment, which follows its road type: a truck picks its
        /// rimpull and retard tables for it.
        /// </summary>
        public class HaulSegmentPropulsionOption
        {
            public SegmentRoadType RoadType { get; set; }

            public static HaulSegmentPropulsionOption GetDefault(SegmentRoadType roadType)
            {
                return new HaulSegmentPropulsionOption { RoadType = roadType };
            }

            public override bool Equals(object obj)
            {
                return obj is HaulSegmentPropulsionOption o && o.RoadType == RoadType;
            }

            public override int GetHashCode()
            {
                return (int)RoadType;
            }

            public override string ToString()
            {
                return RoadType.ToString();
            }
        }
    }
}
