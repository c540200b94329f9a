using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.UiHelper;
using Newtonsoft.Json;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.Equipment
{
    /// <summary>
    /// A haul truck: its axle weights, its rimpull and retard profiles, and the speeds it is driven
    /// at by grade and by deflection angle, empty and loaded. Masses are in kg, speeds in m/s.
    /// </summary>
    public class Truck : IValidator
    {
        [JsonProperty]
        public string VisibleName { get; private set; }

        [JsonProperty("Weight")]
        private EquipmentWeight weight;
        [JsonProperty("RimpullTables")]
        private RimpullTable[] rimpullTables;
        [JsonProperty("RetardTables")]
        private RimpullTable[] retardTables;
        [JsonProperty("SpeedByGradeEmpty")]
        private SpeedByGradePoints speedByGradeEmpty;
        [JsonProperty("SpeedByGradeLoaded")]
        private SpeedByGradePoints speedByGradeLoaded;
        [JsonProperty("SpeedByDeflectionEmpty")]
        private SpeedByDeflectionAnglePoints speedByDeflectionEmpty;
        [JsonProperty("SpeedByDeflectionLoaded")]
        private SpeedByDeflectionAnglePoints speedByDeflectionLoaded;

        private readonly Dictionary<HaulSegmentPropulsionOption, PropulsionCache> cache = new Dictionary<HaulSegmentPropulsionOption, PropulsionCache>();

        /// <summary>
        /// The tables of the truck for one propulsion option: the option it honours and the rimpull
        /// and retard profiles it uses there.
        /// </summary>
        public class PropulsionCache
        {
            public HaulSegmentPropulsionOption PropulsionOption { get; }
            public RimpullTable Rimpull { get; }
            public RimpullTable Retard { get; }

            public PropulsionCache(HaulSegmentPropulsionOption propulsionOption, RimpullTable rimpull, RimpullTable retard)
            {
                PropulsionOption = propulsionOption;
                Rimpull = rimpull;
                Retard = retard;
            }
        }

        /// <summary>
        /// The speed tables come empty before loaded.
        /// </summary>
        public Truck(string name, EquipmentWeight weight, RimpullTable[] rimpullTables, RimpullTable[] retardTables,
            SpeedByGradePoints speedByGradeEmpty, SpeedByGradePoints speedByGradeLoaded,
            SpeedByDeflectionAnglePoints speedByDeflectionEmpty, SpeedByDeflectionAnglePoints speedByDeflectionLoaded)
        {
            VisibleName = name;
            this.weight = weight;
            this.rimpullTables = rimpullTables ?? new RimpullTable[0];
            this.retardTables = retardTables ?? new RimpullTable[0];
            this.speedByGradeEmpty = speedByGradeEmpty;
            this.speedByGradeLoaded = speedByGradeLoaded;
            this.speedByDeflectionEmpty = speedByDeflectionEmpty;
            this.speedByDeflectionLoaded = speedByDeflectionLoaded;
        }

        [JsonConstructor]
        private Truck()
        {
        }

        /// <summary>
        /// The payload in kg: the loaded weight less the empty weight.
        /// </summary>
        [JsonIgnore]
        public double Payload => weight.Payload;

        /// <summary>
        /// The mass in kg, loaded or empty.
        /// </summary>
        public double getMass(bool loaded)
        {
            return loaded ? weight.Loaded : weight.Empty;
        }

        public EquipmentWeight GetEquipmentWeight()
        {
            return weight;
        }

        public IEnumerable<RimpullTable> GetRimpullTables()
        {
            return rimpullTables;
        }

        public IEnumerable<RimpullTable> GetRetardTables()
        {
            return retardTables;
        }

        /// <summary>
        /// The rimpull profile of that name; "" (or null) is the default profile, the first one. Null
        /// when no profile has the name.
        /// </summary>
        public RimpullTable GetRimpullForProfileName(string profileName)
        {
            return FindProfile(rimpullTables, profileName);
        }

        /// <summary>
        /// The retard profile of that name; "" (or null) is the default profile, the first one. Null
        /// when no profile has the name.
        /// </summary>
        public RimpullTable GetRetardForProfileName(string profileName)
        {
            return FindProfile(retardTables, profileName);
        }

        private static RimpullTable FindProfile(RimpullTable[] tables, string profileName)
        {
            if (string.IsNullOrEmpty(profileName))
                return tables.FirstOrDefault();
            return tables.FirstOrDefault(t => t.VisibleName == profileName);
        }

        public SpeedByGradePoints GetSpeedByGrade(bool loaded)
        {
            return loaded ? speedByGradeLoaded : speedByGradeEmpty;
        }

        public SpeedByDeflectionAnglePoints GetSpeedByDeflection(bool loaded)
        {
            return loaded ? speedByDeflectionLoaded : speedByDeflectionEmpty;
        }

        /// <summary>
        /// The rimpull profile for the road type of the option, or the default profile when the
        /// truck has none for that road type.
        /// </summary>
        public RimpullTable GetRimpullTable(HaulSegmentPropulsionOption option)
        {
            return ForRoadType(rimpullTables, option);
        }

        /// <summary>
        /// The retard profile for the road type of the option, or the default profile when the truck
        /// has none for that road type.
        /// </summary>
        public RimpullTable GetRetardTable(HaulSegmentPropulsionOption option)
        {
            return ForRoadType(retardTables, option);
        }

        private static RimpullTable ForRoadType(RimpullTable[] tables, HaulSegmentPropulsionOption option)
        {
            return tables.FirstOrDefault(t => option != null && t.RoadType == option.RoadType) ?? tables.FirstOrDefault();
        }

        /// <summary>
        /// What the truck does on a segment with that propulsion option: the option it honours (that
        /// of its default rimpull profile when it has none for the road type) and its profiles there.
        /// </summary>
        public PropulsionCache GetCache(HaulSegmentPropulsionOption option)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(option, out var entry))
                {
                    var rimpull = GetRimpullTable(option);
                    var honoured = rimpull == null || rimpull.RoadType == option.RoadType ? option : HaulSegmentPropulsionOption.GetDefault(rimpull.RoadType);
                    entry = new PropulsionCache(honoured, rimpull, GetRetardTable(honoured));
                    cache[option] = entry;
                }
                return entry;
            }
        }

        /// <summary>
        /// Prepares every rimpull and retard curve for the speed look-ups.
        /// </summary>
        public Task Prepare_Async()
        {
            return Task.Run(() =>
            {
                foreach (var table in rimpullTables.Concat(retardTables))
                    table.Prepare();
            });
        }

        /// <summary>
        /// A deep copy: no table is shared with this truck.
        /// </summary>
        public Truck Clone()
        {
            return JsonConvert.DeserializeObject<Truck>(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Refuses a truck without a name, without a rimpull or a retard profile, or with any part
        /// that is not valid; the message names the first fault.
        /// </summary>
        public (bool valid, string message) IsValid()
        {
            if (string.IsNullOrWhiteSpace(VisibleName))
                return (false, "The truck has no name");
            if (rimpullTables.Length == 0)
                return (false, "The truck has no rimpull profile");
            if (retardTables.Length == 0)
                return (false, "The truck has no retard profile");
            var parts = new List<(string name, IValidator part)> { ("Weights", weight) };
            parts.AddRange(rimpullTables.Select((t, i) => ($"Rimpull {i + 1}", (IValidator)t)));
            parts.AddRange(retardTables.Select((t, i) => ($"Retard {i + 1}", (IValidator)t)));
            parts.Add(("Speed by grade, empty", speedByGradeEmpty));
            parts.Add(("Speed by grade, loaded", speedByGradeLoaded));
            parts.Add(("Speed by deflection, empty", speedByDeflectionEmpty));
            parts.Add(("Speed by deflection, loaded", speedByDeflectionLoaded));
            foreach (var (name, part) in parts)
            {
                if (part == null)
                    return (false, $"{name}: missing");
                var result = part.IsValid();
                if (!result.valid)
                    return (false, $"{name}: {result.message}");
            }
            return (true, "All good");
        }
    }
}
