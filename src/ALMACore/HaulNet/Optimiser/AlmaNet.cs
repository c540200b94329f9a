using System.Collections.Generic;
using System.Linq;
using ALMACore.HaulNet;
using Newtonsoft.Json;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.HaulNet.Optimiser
{
    /// <summary>
    /// The haul network as the optimiser sees it: straight segments between points, keyed by
    /// GetKeyPairCode so that a segment has one key whichever way it is named; the named locations;
    /// the global restriction flags. Segments have no direction.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AlmaNet
    {
        public enum PathFindingCostFunction
        {
            Distance,
            TravelTime
        }

        /// <summary>
        /// The names of a segment: its own name, the group it belongs to and what made it (a file,
        /// a surface, the user).
        /// </summary>
        public class AlmaSegmentName
        {
            public string Name { get; set; }
            public string GroupName { get; set; }
            public string GeneratedBy { get; set; }

            [JsonConstructor]
            public AlmaSegmentName(string name, string groupName, string generatedBy)
            {
                Name = name;
                GroupName = groupName;
                GeneratedBy = generatedBy;
            }

            /// <summary>
            /// The names of a segment nobody named. A fresh copy on each read.
            /// </summary>
            public static AlmaSegmentName Default => new AlmaSegmentName("Unnamed", "Default", "Unknown");

            public AlmaSegmentName Clone()
            {
                return new AlmaSegmentName(Name, GroupName, GeneratedBy);
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// One segment: its end points (in key order) and its properties.
        /// </summary>
        public class AlmaSegment
        {
            public AlmaPoint From { get; set; }
            public AlmaPoint To { get; set; }
            public AlmaSegmentName Name { get; set; } = AlmaSegmentName.Default;
            public SegmentRoadType RoadType { get; set; }
            /// <summary>
            /// As a fraction: 0.02 is 2 % of effective grade; null when the segment has none of its
            /// own and takes the default one.
            /// </summary>
            public double? RollingResistance { get; set; }
            public HaulSegmentFlagList Flags { get; set; } = new HaulSegmentFlagList();

            [JsonIgnore]
            public (AlmaPoint, AlmaPoint) Key => (From, To);
        }

        private readonly Dictionary<(AlmaPoint, AlmaPoint), AlmaSegment> segments = new Dictionary<(AlmaPoint, AlmaPoint), AlmaSegment>();
        private readonly Dictionary<AlmaPoint, HashSet<AlmaPoint>> adjacency = new Dictionary<AlmaPoint, HashSet<AlmaPoint>>();
        private readonly Dictionary<AlmaPoint, AlmaJunction> locations = new Dictionary<AlmaPoint, AlmaJunction>();
        private readonly List<HaulSegmentRestrictionFlag> globalFlags = new List<HaulSegmentRestrictionFlag>();

        /// <summary>
        /// Set by every change; cleared by whoever saved or processed the network.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// The key of the segment between a and b: the two points with the lower one first, so
        /// (a, b) and (b, a) give the same key.
        /// </summary>
        public static (AlmaPoint, AlmaPoint) GetKeyPairCode(AlmaPoint a, AlmaPoint b)
        {
            return a.CompareTo(b) <= 0 ? (a, b) : (b, a);
        }

        public int SegmentCount => segments.Count;

        public IEnumerable<AlmaSegment> Segments => segments.Values;

        /// <summary>
        /// Every point: segment ends and locations.
        /// </summary>
        public IEnumerable<AlmaPoint> Points => adjacency.Keys.Union(locations.Keys);

        public IEnumerable<AlmaJunction> Junctions => locations.Values;

        public IReadOnlyList<HaulSegmentRestrictionFlag> GlobalFlags => globalFlags;

        /// <summary>
        /// The segment between a and b, either way round; null when there is none.
        /// </summary>
        public AlmaSegment GetSegment(AlmaPoint a, AlmaPoint b)
        {
            if (a == null || b == null)
                return null;
            segments.TryGetValue(GetKeyPairCode(a, b), out var segment);
            return segment;
        }

        /// <summary>
        /// The points joined to p by a segment.
        /// </summary>
        public AlmaPoint[] GetConnectedPoints(AlmaPoint p)
        {
            return p != null && adjacency.TryGetValue(p, out var next) ? next.ToArray() : new AlmaPoint[0];
        }

        /// <summary>
        /// The location at p, or null.
        /// </summary>
        public AlmaJunction GetJunction(AlmaPoint p)
        {
            if (p == null)
                return null;
            locations.TryGetValue(p, out var junction);
            return junction;
        }

        /// <summary>
        /// Joins a and b. Joining an existing segment only renames it. A point cannot be joined to
        /// itself.
        /// </summary>
        public bool JoinSegment(AlmaPoint a, AlmaPoint b, AlmaSegmentName name, double? rollingResistance)
        {
            if (a == null || b == null || a.Equals(b))
                return false;
            var key = GetKeyPairCode(a, b);
            if (segments.TryGetValue(key, out var existing))
            {
                existing.Name = (name ?? AlmaSegmentName.Default).Clone();
            }
            else
            {
                segments[key] = new AlmaSegment
                {
                    From = key.Item1,
                    To = key.Item2,
                    Name = (name ?? AlmaSegmentName.Default).Clone(),
                    RollingResistance = rollingResistance
                };
                Link(a, b);
                Link(b, a);
            }
            IsDirty = true;
            return true;
        }

        /// <summary>
        /// Removes the segment between a and b, either way round. A point left with no segment and
        /// no location leaves the network.
        /// </summary>
        public bool RemoveSegment(AlmaPoint a, AlmaPoint b)
        {
            if (a == null || b == null || !segments.Remove(GetKeyPairCode(a, b)))
                return false;
            Unlink(a, b);
            Unlink(b, a);
            IsDirty = true;
            return true;
        }

        /// <summary>
        /// Makes p a location of that name and type; p need not be on a segment.
        /// </summary>
        public void SetLocation(AlmaPoint p, string name, LocationType type)
        {
            locations[p] = new AlmaJunction(p, name, type);
            IsDirty = true;
        }

        /// <summary>
        /// Takes the location off p. A point that still has segments stays in the network as a
        /// plain point (downgraded); one without segments leaves it (removed). False when p is no
        /// location.
        /// </summary>
        public bool RemoveLocation(AlmaPoint p, out bool removed)
        {
            removed = false;
            if (p == null || !locations.Remove(p))
                return false;
            removed = !adjacency.ContainsKey(p);
            IsDirty = true;
            return true;
        }

        /// <summary>
        /// One above the highest global index in use; 0 when there are no flags.
        /// </summary>
        public int NextGlobalFlagIndex => globalFlags.Count == 0 ? 0 : globalFlags.Max(f => f.GlobalIndex) + 1;

        /// <summary>
        /// The global flag equal to flag, or null.
        /// </summary>
        public HaulSegmentRestrictionFlag FindGlobalFlag(HaulSegmentRestrictionFlag flag)
        {
            return globalFlags.FirstOrDefault(f => f.Equals(flag));
        }

        /// <summary>
        /// Adds a copy of flag to the global flags; it needs a global index no other flag has. Gives
        /// null when added, else the reason it was not.
        /// </summary>
        public string AddGlobalFlag(HaulSegmentRestrictionFlag flag)
        {
            if (flag == null || flag.GlobalIndex < 0)
                return "A flag needs a global index of 0 or more";
            if (globalFlags.Any(f => f.GlobalIndex == flag.GlobalIndex))
                return $"Global index {flag.GlobalIndex} is already used";
            globalFlags.Add(flag.Clone());
            IsDirty = true;
            return null;
        }

        /// <summary>
        /// Removes the global flag equal to flag, and takes it off every segment.
        /// </summary>
        public bool RemoveGlobalFlag(HaulSegmentRestrictionFlag flag)
        {
            if (globalFlags.RemoveAll(f => f.Equals(flag)) == 0)
                return false;
            foreach (var s in segments.Values)
                s.Flags.RemoveAll(f => f.Equals(flag));
            IsDirty = true;
            return true;
        }

        /// <summary>
        /// Puts replacement in place of the global flag equal to flag, on the global list and on
        /// every segment. Gives the segment flags replaced, the segments looked at and the global
        /// records replaced.
        /// </summary>
        public (int nFlags, int nSegs, int nNets) ReplaceGlobalFlag(HaulSegmentRestrictionFlag flag, HaulSegmentRestrictionFlag replacement)
        {
            int nNets = 0, nFlags = 0;
            for (int i = 0; i < globalFlags.Count; i++)
            {
                if (globalFlags[i].Equals(flag))
                {
                    globalFlags[i] = replacement.Clone();
                    nNets++;
                }
            }
            foreach (var s in segments.Values)
            {
                for (int i = 0; i < s.Flags.Count; i++)
                {
                    if (s.Flags[i].Equals(flag))
                    {
                        s.Flags[i] = replacement.Clone();
                        nFlags++;
                    }
                }
            }
            if (nNets + nFlags > 0)
                IsDirty = true;
            return (nFlags, segments.Count, nNets);
        }

        /// <summary>
        /// Sets or clears a global flag on a segment. False when there is no such segment or flag.
        /// </summary>
        public bool SetSegmentFlag(AlmaPoint a, AlmaPoint b, HaulSegmentRestrictionFlag flag, bool enabled)
        {
            var segment = GetSegment(a, b);
            var global = FindGlobalFlag(flag);
            if (segment == null || global == null)
                return false;
            segment.Flags.RemoveAll(f => f.Equals(global));
            if (enabled)
                segment.Flags.Add(global.Clone());
            IsDirty = true;
            return true;
        }

        /// <summary>
        /// A copy of the network's read-out for the tables and trees; a segment without a rolling
        /// resistance of its own shows the default one.
        /// </summary>
        public ReadOnlyAlmaNet ToReadOnly(double defaultRollingResistance)
        {
            var net = new ReadOnlyAlmaNet
            {
                AllJunctions = locations.Values.Select(j => j.Clone()).ToList(),
                AllStrings = new List<AlmaString>(),
                GlobalFlagList = globalFlags.Select(f => f.Clone()).ToList(),
                GlobalPropulsionOptions = new[] { SegmentRoadType.Standard, SegmentRoadType.Trolley, SegmentRoadType.Other }
                    .Select(HaulSegmentPropulsionOption.GetDefault).ToList(),
                Names = new Dictionary<(AlmaPoint, AlmaPoint), AlmaSegmentName>(),
                SegmentFlags = new Dictionary<(AlmaPoint, AlmaPoint), HaulSegmentFlagList>(),
                SegmentPropulsionOptions = new Dictionary<(AlmaPoint, AlmaPoint), HaulSegmentPropulsionOption>(),
                RoadTypes = new Dictionary<(AlmaPoint, AlmaPoint), SegmentRoadType>(),
                RollingResistance = new Dictionary<(AlmaPoint, AlmaPoint), double>(),
                StringLookup = new Dictionary<(AlmaPoint, AlmaPoint), AlmaString>()
            };
            foreach (var s in segments.Values)
            {
                var str = new AlmaString(s.From, s.To);
                net.AllStrings.Add(str);
                net.StringLookup[s.Key] = str;
                net.Names[s.Key] = s.Name.Clone();
                net.SegmentFlags[s.Key] = new HaulSegmentFlagList(s.Flags.Select(f => f.Clone()));
                net.SegmentPropulsionOptions[s.Key] = HaulSegmentPropulsionOption.GetDefault(s.RoadType);
                net.RoadTypes[s.Key] = s.RoadType;
                net.RollingResistance[s.Key] = s.RollingResistance ?? defaultRollingResistance;
            }
            return net;
        }

        private void Link(AlmaPoint from, AlmaPoint to)
        {
            if (!adjacency.TryGetValue(from, out var next))
                adjacency[from] = next = new HashSet<AlmaPoint>();
            next.Add(to);
        }

        private void Unlink(AlmaPoint from, AlmaPoint to)
        {
            if (adjacency.TryGetValue(from, out var next) && next.Remove(to) && next.Count == 0)
                adjacency.Remove(from);
        }

        [JsonProperty("segments", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<AlmaSegment> SegmentList
        {
            get => segments.Values.ToList();
            set
            {
                segments.Clear();
                adjacency.Clear();
                foreach (var s in value ?? new List<AlmaSegment>())
                {
                    var key = GetKeyPairCode(s.From, s.To);
                    s.From = key.Item1;
                    s.To = key.Item2;
                    segments[key] = s;
                    Link(s.From, s.To);
                    Link(s.To, s.From);
                }
            }
        }

        [JsonProperty("locations", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<AlmaJunction> LocationList
        {
            get => locations.Values.ToList();
            set
            {
                locations.Clear();
                foreach (var j in value ?? new List<AlmaJunction>())
                    locations[j.Point] = j;
            }
        }

        [JsonProperty("flags", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<HaulSegmentRestrictionFlag> GlobalFlagList
        {
            get => globalFlags;
            set
            {
                globalFlags.Clear();
                globalFlags.AddRange(value ?? new List<HaulSegmentRestrictionFlag>());
            }
        }
    }
}
