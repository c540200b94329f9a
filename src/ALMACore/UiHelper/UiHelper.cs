using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.IO;
using ALMACore.Parameters;
using Newtonsoft.Json;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.UiHelper
{
    /// <summary>
    /// The core's facade: the current project and its haul network, the network's read-outs and
    /// edits, the settings. Every call answers a UiResponse, alone or with its result. The network
    /// part lives here; licence, trucks, mine plans and routes have their own files.
    /// </summary>
    public partial class UiHelper
    {
        /// <summary>
        /// The current project; it holds the live network as its first network profile.
        /// </summary>
        internal ALMAProject currentProject = new ALMAProject();
        /// <summary>
        /// The live network; null until one is loaded.
        /// </summary>
        internal AlmaNet almaNet;
        internal PropertiesCore coreProperties = PropertiesCore.Default;
        internal PropertiesHaulnet netProperties = PropertiesHaulnet.Default;
        /// <summary>
        /// True while a network is being loaded.
        /// </summary>
        internal bool loading;

        public UiHelper()
        {
        }

        /// <summary>
        /// Loading while a network loads; else the licence state when the licence is not valid;
        /// else NotLoaded until a network is loaded; else OK.
        /// </summary>
        public CoreStatus Status()
        {
            if (loading)
                return CoreStatus.Loading;
            if (licenceStatus != CoreStatus.OK)
                return licenceStatus;
            return almaNet == null ? CoreStatus.NotLoaded : CoreStatus.OK;
        }

        public static string GetStatusMessage(CoreStatus status)
        {
            switch (status)
            {
                case CoreStatus.OK: return "AlmaCore is ready";
                case CoreStatus.Loading: return "AlmaCore is loading a haul network";
                case CoreStatus.NotLoaded: return "No haul network is loaded";
                case CoreStatus.NoLicenceFile: return "No licence file was found";
                case CoreStatus.LicenceVoid: return "The licence is not valid";
                case CoreStatus.LicenseExpired: return "The licence has expired";
                default: return "AlmaCore met an error";
            }
        }

        /// <summary>
        /// The live network as haul segments, one two-point string per segment; null when none is
        /// loaded.
        /// </summary>
        public HaulNetwork HaulNet => almaNet == null ? null : HaulNetwork.FromAlmaNet(almaNet);

        /// <summary>
        /// The current project. It holds the live network itself, so the cached project is always
        /// current whatever load asks.
        /// </summary>
        public Task<(UiResponse Response, ALMAProject Project)> UIHelper_GetCurrentProject(bool load)
        {
            return Task.FromResult((UiResponse.Success(), currentProject));
        }

        #region Loading

        /// <summary>
        /// An empty network becomes the live one.
        /// </summary>
        public Task<UiResponse> UIHelper_Net_LoadDefaultHaulageNetwork_Async(ALMAProgressHelper progress, Logger log)
        {
            return Task.FromResult(SetLiveNetwork(new AlmaNet(), "Default haul network loaded", progress));
        }

        /// <summary>
        /// The project becomes the current one and its first network profile the live network (an
        /// empty one when it has none). A null project starts a new one.
        /// </summary>
        public Task<UiResponse> UIHelper_IO_LoadHaulageNetworkFromProject_Async(ALMAProject project, ALMAProgressHelper progress = null, Logger log = null)
        {
            currentProject = project ?? new ALMAProject();
            var net = currentProject.Data.AlmaNetworkProfiles.FirstOrDefault() ?? new AlmaNet();
            return Task.FromResult(SetLiveNetwork(net, "Project network loaded", progress));
        }

        /// <summary>
        /// A network saved as JSON becomes the live one.
        /// </summary>
        public async Task<UiResponse> UIHelper_IO_LoadHaulageNetworkFromJSON_Async(string json, ALMAProgressHelper progress = null, Logger log = null)
        {
            loading = true;
            try
            {
                var net = await Task.Run(() => JsonConvert.DeserializeObject<AlmaNet>(json ?? ""));
                if (net == null)
                    return Failed("The JSON text holds no haul network", progress);
                return SetLiveNetwork(net, "Haul network loaded from JSON", progress);
            }
            catch (Exception e)
            {
                return Failed("Cannot read the haul network JSON: " + e.Message, progress);
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Network (or, when null, the live network, or a new one) becomes the live network, with
        /// the nodes added to it as locations.
        /// </summary>
        public Task<UiResponse> UIHelper_IO_LoadAlmaHaulageNetworkAsync(AlmaJunction[] nodes, AlmaNet network, ALMAProgressHelper progress = null, Logger log = null)
        {
            var net = network ?? almaNet ?? new AlmaNet();
            foreach (var node in nodes ?? new AlmaJunction[0])
                net.SetLocation(node.Point, node.Name, node.Type);
            return Task.FromResult(SetLiveNetwork(net, $"Haul network of {net.SegmentCount} segments and {net.Junctions.Count()} locations loaded", progress));
        }

        /// <summary>
        /// A network from the texts of a segments CSV file and a nodes CSV file, read with the
        /// default columns, becomes the live one. Either text may be empty.
        /// </summary>
        public async Task<UiResponse> UIHelper_IO_LoadHaulageNetworkFromCSV_Async(string segments, string nodes, ALMAProgressHelper progress = null, Logger log = null)
        {
            loading = true;
            try
            {
                int digits = netProperties.Points.RoundDigits;
                var (resp, net) = await Task.Run(() =>
                {
                    var haulNet = new HaulNetwork();
                    if (!string.IsNullOrWhiteSpace(segments))
                    {
                        var read = AlmaTextFileImportExport.ReadHaulNetworkCsv(new StringReader(segments), new SegmentMappings(), digits);
                        if (!read.Response.OK)
                            return (read.Response, (AlmaNet)null);
                        haulNet = read.network;
                    }
                    if (!string.IsNullOrWhiteSpace(nodes))
                    {
                        var read = AlmaTextFileImportExport.ReadAlmaNodesCsv(new StringReader(nodes), new NodeMappings(), digits);
                        if (!read.Response.OK)
                            return (read.Response, (AlmaNet)null);
                        haulNet.Locations.AddRange(read.locations);
                    }
                    return (UiResponse.Success(), haulNet.ToAlmaNet());
                });
                if (!resp.OK)
                    return Failed(resp.Message, progress);
                return SetLiveNetwork(net, $"Haul network of {net.SegmentCount} segments loaded from CSV", progress);
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// Reads a segments CSV file as the optimiser's network, without loading it.
        /// </summary>
        public async Task<(UiResponse Response, AlmaNet network)> UIHelper_IO_GetAlmaNetworkFromFile(string path, SegmentMappings map, ALMAProgressHelper progress, Logger log)
        {
            var (resp, haulNet) = await UIHelper_IO_GetNetworkFromFile(path, map, progress, log);
            return (resp, haulNet?.ToAlmaNet());
        }

        /// <summary>
        /// Reads a segments CSV file as haul segments, without loading it.
        /// </summary>
        public Task<(UiResponse Response, HaulNetwork network)> UIHelper_IO_GetNetworkFromFile(string path, SegmentMappings map, ALMAProgressHelper progress, Logger log)
        {
            int digits = netProperties.Points.RoundDigits;
            return Task.Run(() => ReadFile(path, reader => AlmaTextFileImportExport.ReadHaulNetworkCsv(reader, map, digits)));
        }

        /// <summary>
        /// Reads a nodes CSV file as locations, without loading them.
        /// </summary>
        public Task<(UiResponse Response, AlmaJunction[] locations)> UIHelper_IO_GetAlmaLocationsFromFile(string path, NodeMappings map, ALMAProgressHelper progress, Logger log)
        {
            int digits = netProperties.Points.RoundDigits;
            return Task.Run(() =>
            {
                var (resp, nodes) = ReadFile(path, reader => AlmaTextFileImportExport.ReadAlmaNodesCsv(reader, map, digits));
                return (resp, nodes ?? new AlmaJunction[0]);
            });
        }

        #endregion

        #region Read-out

        public Task<(UiResponse Response, IEnumerable<AlmaJunction> nodes)> UIHelper_Net_GetAllAlmaNodes_Async(Logger log)
        {
            if (almaNet == null)
                return Task.FromResult((NoNetwork(), Enumerable.Empty<AlmaJunction>()));
            return Task.FromResult((UiResponse.Success(), (IEnumerable<AlmaJunction>)almaNet.Junctions.Select(j => j.Clone()).ToArray()));
        }

        public Task<(UiResponse Response, AlmaString[] strings)> UIHelper_Net_GetAllAlmaSegments(Logger log)
        {
            if (almaNet == null)
                return Task.FromResult((NoNetwork(), new AlmaString[0]));
            return Task.FromResult((UiResponse.Success(), almaNet.Segments.Select(s => new AlmaString(s.From, s.To)).ToArray()));
        }

        public (UiResponse, ReadOnlyAlmaNet) UIHelper_Net_GetAlmaNetProperties(ALMAProgressHelper progress, Logger log)
        {
            if (almaNet == null)
                return (NoNetwork(), null);
            return (UiResponse.Success(), almaNet.ToReadOnly(netProperties.Global.GlobalRollingResistance));
        }

        public Task<(UiResponse Response, HaulSegmentRestrictionFlag[] list)> GetGlobalAlmaFlags(ALMAProgressHelper progress, Logger log)
        {
            if (almaNet == null)
                return Task.FromResult((NoNetwork(), new HaulSegmentRestrictionFlag[0]));
            return Task.FromResult((UiResponse.Success(), almaNet.GlobalFlags.OrderBy(f => f.GlobalIndex).Select(f => f.Clone()).ToArray()));
        }

        /// <summary>
        /// A segment name no segment has yet: "Segment n".
        /// </summary>
        public (UiResponse, string) UIHelper_GetNextUniqueSegmentID(Logger log)
        {
            if (almaNet == null)
                return (NoNetwork(), "");
            var names = new HashSet<string>(almaNet.Segments.Select(s => s.Name.Name));
            int n = almaNet.SegmentCount + 1;
            while (names.Contains("Segment " + n))
                n++;
            return (UiResponse.Success(), "Segment " + n);
        }

        public (UiResponse, HaulSegmentList) UIHelper_GetNewHaulSegmentList(Logger log)
        {
            return (UiResponse.Success(), new HaulSegmentList());
        }

        /// <summary>
        /// The points joined to point by a segment.
        /// </summary>
        public (UiResponse, AlmaPoint[]) UIHelper_GetAlmaSegmentsAt(AlmaPoint point, Logger log)
        {
            if (almaNet == null)
                return (NoNetwork(), new AlmaPoint[0]);
            return (UiResponse.Success(), almaNet.GetConnectedPoints(point));
        }

        /// <summary>
        /// The location at point, or null.
        /// </summary>
        public (UiResponse, AlmaJunction) UIHelper_GetJunctionAtPoint(AlmaPoint point, Logger log)
        {
            if (almaNet == null)
                return (NoNetwork(), null);
            return (UiResponse.Success(), almaNet.GetJunction(point)?.Clone());
        }

        public (UiResponse, int) UIHelper_GetNextGlobalFlagIndex(Logger log)
        {
            if (almaNet == null)
                return (NoNetwork(), -1);
            return (UiResponse.Success(), almaNet.NextGlobalFlagIndex);
        }

        #endregion

        #region Segment and location edits

        public UiResponse UIHelper_RemoveJoinedAlmaSegment(AlmaPoint from, AlmaPoint to, Logger log)
        {
            if (almaNet == null)
                return NoNetwork();
            return almaNet.RemoveSegment(from, to) ? UiResponse.Success("Segment removed") : NoSegment(from, to);
        }

        public UiResponse UIHelper_JoinAlmaSegment(AlmaPoint from, AlmaPoint to, AlmaNet.AlmaSegmentName name, Logger log)
        {
            if (almaNet == null)
                return NoNetwork();
            if (!almaNet.JoinSegment(from, to, name, null))
                return UiResponse.Failure($"Cannot join {from} to {to}");
            return UiResponse.Success("Segment joined");
        }

        /// <summary>
        /// Joins from and to; the segment's group is the surface it was drawn on.
        /// </summary>
        public UiResponse UIHelper_JoinAlmaSegment(AlmaPoint from, AlmaPoint to, string name, string generatedBy, string surfaceName, Logger log)
        {
            var defaults = AlmaNet.AlmaSegmentName.Default;
            return UIHelper_JoinAlmaSegment(from, to, new AlmaNet.AlmaSegmentName(
                string.IsNullOrEmpty(name) ? defaults.Name : name,
                string.IsNullOrEmpty(surfaceName) ? defaults.GroupName : surfaceName,
                string.IsNullOrEmpty(generatedBy) ? defaults.GeneratedBy : generatedBy), log);
        }

        /// <summary>
        /// Takes the location off point: the second value is true when the point left the network,
        /// false when it stays as a plain point because segments still meet there.
        /// </summary>
        public (UiResponse, bool) UIHelper_RemoveLocation(AlmaPoint point, Logger log)
        {
            if (almaNet == null)
                return (NoNetwork(), false);
            if (!almaNet.RemoveLocation(point, out bool removed))
                return (UiResponse.Failure($"There is no location at {point}"), false);
            return (UiResponse.Success(removed ? "Location removed" : "Location downgraded to a point"), removed);
        }

        /// <summary>
        /// Makes point a location of that name and type.
        /// </summary>
        public UiResponse UIHelper_PromoteAlmaPoint(AlmaPoint point, string name, LocationType type, Logger log)
        {
            if (almaNet == null)
                return NoNetwork();
            if (point == null)
                return UiResponse.Failure("No point to promote");
            if (string.IsNullOrWhiteSpace(name))
                return UiResponse.Failure("A location needs a name");
            almaNet.SetLocation(point, name, type);
            return UiResponse.Success($"{name} is a {type}");
        }

        /// <summary>
        /// Retypes the location at loc's point; loc follows.
        /// </summary>
        public UiResponse UIHelper_SetAlmaLocationType(AlmaJunction loc, LocationType type, Logger log)
        {
            if (almaNet == null)
                return NoNetwork();
            var junction = almaNet.GetJunction(loc?.Point);
            if (junction == null)
                return UiResponse.Failure($"There is no location at {loc?.Point}");
            almaNet.SetLocation(junction.Point, junction.Name, type);
            loc.Type = type;
            return UiResponse.Success($"{junction.Name} is a {type}");
        }

        /// <summary>
        /// Renames the location at loc's point; loc follows.
        /// </summary>
        public UiResponse UIHelper_SetAlmaLocationName(AlmaJunction loc, string name, Logger log)
        {
            if (almaNet == null)
                return NoNetwork();
            var junction = almaNet.GetJunction(loc?.Point);
            if (junction == null)
                return UiResponse.Failure($"There is no location at {loc?.Point}");
            if (string.IsNullOrWhiteSpace(name))
                return UiResponse.Failure("A location needs a name");
            almaNet.SetLocation(junction.Point, name, junction.Type);
            loc.Name = name;
            return UiResponse.Success($"Location renamed {name}");
        }

        public UiResponse UIHelper_SetAlmaSegmentName((AlmaPoint, AlmaPoint) segment, string name, Logger log)
        {
            return EditSegment(segment, s => s.Name = new AlmaNet.AlmaSegmentName(name, s.Name.GroupName, s.Name.GeneratedBy));
        }

        public UiResponse UIHelper_SetAlmaSegmentName((AlmaPoint, AlmaPoint) segment, AlmaNet.AlmaSegmentName name, Logger log)
        {
            return EditSegment(segment, s => s.Name = (name ?? AlmaNet.AlmaSegmentName.Default).Clone());
        }

        public UiResponse UIHelper_SetAlmaSegmentGroupName((AlmaPoint, AlmaPoint) segment, string groupName, Logger log)
        {
            return EditSegment(segment, s => s.Name = new AlmaNet.AlmaSegmentName(s.Name.Name, groupName, s.Name.GeneratedBy));
        }

        public UiResponse UIHelper_SetAlmaSegmentRoadType((AlmaPoint, AlmaPoint) segment, SegmentRoadType type, Logger log)
        {
            return EditSegment(segment, s => s.RoadType = type);
        }

        /// <summary>
        /// Sets the rolling resistance, a fraction, of a segment.
        /// </summary>
        public UiResponse UIHelper_SetAlmaSegmentRollingResistance((AlmaPoint, AlmaPoint) segment, double rollingResistance, Logger log)
        {
            if (double.IsNaN(rollingResistance) || rollingResistance < 0)
                return UiResponse.Failure($"{rollingResistance} is no rolling resistance");
            return EditSegment(segment, s => s.RollingResistance = rollingResistance);
        }

        /// <summary>
        /// The names of a segment; the default names for a segment the network does not have.
        /// </summary>
        public (UiResponse, AlmaNet.AlmaSegmentName) UIHelper_GetAlmaSegmentName((AlmaPoint, AlmaPoint) segment, Logger log)
        {
            var (resp, names) = UIHelper_GetAlmaSegmentNames(new[] { segment }, log);
            return (resp, resp.OK ? names[0] : null);
        }

        /// <summary>
        /// One entry a segment, in order; the per-segment read-outs below give the defaults for a
        /// segment the network does not have.
        /// </summary>
        public (UiResponse, AlmaNet.AlmaSegmentName[]) UIHelper_GetAlmaSegmentNames((AlmaPoint, AlmaPoint)[] segments, Logger log)
        {
            return ReadSegments(segments, s => s?.Name.Clone() ?? AlmaNet.AlmaSegmentName.Default);
        }

        public (UiResponse, SegmentRoadType[]) UIHelper_GetAlmaSegmentRoadTypes((AlmaPoint, AlmaPoint)[] segments, Logger log)
        {
            return ReadSegments(segments, s => s?.RoadType ?? SegmentRoadType.Standard);
        }

        public (UiResponse, double[]) UIHelper_GetAlmaSegmentRollingResistance((AlmaPoint, AlmaPoint)[] segments, Logger log)
        {
            return ReadSegments(segments, s => s?.RollingResistance ?? netProperties.Global.GlobalRollingResistance);
        }

        /// <summary>
        /// Marks the live network changed.
        /// </summary>
        public UiResponse UIHelper_Net_SetDirtyAlmaNet(Logger log)
        {
            if (almaNet == null)
                return NoNetwork();
            almaNet.IsDirty = true;
            return UiResponse.Success();
        }

        #endregion

        #region Flags

        /// <summary>
        /// Adds a global flag; it needs a global index no other flag has (see
        /// UIHelper_GetNextGlobalFlagIndex).
        /// </summary>
        public (UiResponse, bool) UIHelper_AddGlobalAlmaFlag(HaulSegmentRestrictionFlag flag, Logger log)
        {
            if (almaNet == null)
                return (NoNetwork(), false);
            var error = almaNet.AddGlobalFlag(flag);
            return error == null ? (UiResponse.Success(), true) : (UiResponse.Failure(error), false);
        }

        /// <summary>
        /// Removes a global flag and takes it off every segment.
        /// </summary>
        public (UiResponse, bool) UIHelper_RemoveAlmaGlobalFlag(HaulSegmentRestrictionFlag flag, Logger log)
        {
            if (almaNet == null)
                return (NoNetwork(), false);
            return almaNet.RemoveGlobalFlag(flag) ? (UiResponse.Success(), true) : (NoFlag(flag), false);
        }

        public (UiResponse, (int nFlags, int nSegs, int nNets)) UIHelper_ChangeAlmaGlobalFlagName(HaulSegmentRestrictionFlag flag, string name, Logger log)
        {
            if (string.IsNullOrWhiteSpace(name))
                return (UiResponse.Failure("A flag needs a name"), (0, 0, 0));
            if (almaNet != null && almaNet.GlobalFlags.Any(f => f.GlobalIndex != flag.GlobalIndex && string.Equals(f.FlagName, name, StringComparison.OrdinalIgnoreCase)))
                return (UiResponse.Failure($"Another flag is named {name}"), (0, 0, 0));
            return ReplaceFlag(flag, f => f.FlagName = name);
        }

        public (UiResponse, (int nFlags, int nSegs, int nNets)) UIHelper_ChangeAlmaGlobalFlagType(HaulSegmentRestrictionFlag flag, HaulSegmentGeneralAccessFlagType type, Logger log)
        {
            return ReplaceFlag(flag, f => f.FlagType = type);
        }

        /// <summary>
        /// Sets or clears a global flag on a segment.
        /// </summary>
        public UiResponse UIHelper_SetAlmaFlag((AlmaPoint, AlmaPoint) segment, HaulSegmentRestrictionFlag flag, bool enabled, Logger log)
        {
            if (almaNet == null)
                return NoNetwork();
            if (almaNet.FindGlobalFlag(flag) == null)
                return NoFlag(flag);
            return almaNet.SetSegmentFlag(segment.Item1, segment.Item2, flag, enabled) ? UiResponse.Success() : NoSegment(segment.Item1, segment.Item2);
        }

        /// <summary>
        /// Whether each segment carries the flag, in order.
        /// </summary>
        public (UiResponse, bool[]) UIHelper_GetAlmaSegmentFlagEnabledList((AlmaPoint, AlmaPoint)[] segments, HaulSegmentRestrictionFlag flag, Logger log)
        {
            return ReadSegments(segments, s => s != null && s.Flags.HasFlag(flag));
        }

        #endregion

        #region Properties

        public Task<UiResponse> UIHelper_Core_SetProperties_Async(PropertiesCore properties, Logger log)
        {
            coreProperties = properties;
            return Task.FromResult(UiResponse.Success());
        }

        public Task<UiResponse> UIHelper_Net_SetProperties_Async(PropertiesHaulnet properties, Logger log)
        {
            netProperties = properties;
            return Task.FromResult(UiResponse.Success());
        }

        public (UiResponse, PropertiesHaulnet?) UIHelper_Net_GetProperties(Logger log)
        {
            return (UiResponse.Success(), netProperties);
        }

        public Task<(UiResponse, PropertiesHaulnet?)> UIHelper_Net_GetProperties_Async(Logger log)
        {
            return Task.FromResult(UIHelper_Net_GetProperties(log));
        }

        public (UiResponse, PropertiesCore?) UIHelper_Core_GetProperties(Logger log)
        {
            return (UiResponse.Success(), coreProperties);
        }

        public Task<(UiResponse, PropertiesCore?)> UIHelper_Core_GetProperties_Async(Logger log)
        {
            return Task.FromResult(UIHelper_Core_GetProperties(log));
        }

        #endregion

        /// <summary>
        /// Makes net the live network and the current project's first network profile.
        /// </summary>
        private UiResponse SetLiveNetwork(AlmaNet net, string message, ALMAProgressHelper progress)
        {
            var profiles = currentProject.Data.AlmaNetworkProfiles;
            if (profiles.Count == 0)
                profiles.Add(net);
            else
                profiles[0] = net;
            almaNet = net;
            progress?.Report(100, ALMAProgressType.Success);
            return UiResponse.Success(message);
        }

        private static UiResponse Failed(string message, ALMAProgressHelper progress)
        {
            progress?.Report(100, ALMAProgressType.Error);
            return UiResponse.Failure(message);
        }

        private static (UiResponse, T) ReadFile<T>(string path, Func<TextReader, (UiResponse, T)> read)
        {
            try
            {
                using (var reader = new StreamReader(path))
                    return read(reader);
            }
            catch (Exception e)
            {
                return (UiResponse.Failure($"Cannot read {path}: {e.Message}"), default(T));
            }
        }

        private static UiResponse NoNetwork()
        {
            return UiResponse.Failure("No haul network is loaded", CoreStatus.NotLoaded);
        }

        private static UiResponse NoSegment(AlmaPoint from, AlmaPoint to)
        {
            return UiResponse.Failure($"There is no segment between {from} and {to}");
        }

        private static UiResponse NoFlag(HaulSegmentRestrictionFlag flag)
        {
            return UiResponse.Failure($"There is no global flag {flag?.FlagName} ({flag?.FlagType}, index {flag?.GlobalIndex})");
        }

        private UiResponse EditSegment((AlmaPoint, AlmaPoint) key, Action<AlmaNet.AlmaSegment> edit)
        {
            if (almaNet == null)
                return NoNetwork();
            var segment = almaNet.GetSegment(key.Item1, key.Item2);
            if (segment == null)
                return NoSegment(key.Item1, key.Item2);
            edit(segment);
            almaNet.IsDirty = true;
            return UiResponse.Success();
        }

        private (UiResponse, T[]) ReadSegments<T>((AlmaPoint, AlmaPoint)[] keys, Func<AlmaNet.AlmaSegment, T> read)
        {
            keys = keys ?? new (AlmaPoint, AlmaPoint)[0];
            if (almaNet == null)
                return (NoNetwork(), keys.Select(k => read(null)).ToArray());
            return (UiResponse.Success(), keys.Select(k => read(almaNet.GetSegment(k.Item1, k.Item2))).ToArray());
        }

        private (UiResponse, (int nFlags, int nSegs, int nNets)) ReplaceFlag(HaulSegmentRestrictionFlag flag, Action<HaulSegmentRestrictionFlag> change)
        {
            if (almaNet == null)
                return (NoNetwork(), (0, 0, 0));
            var global = almaNet.FindGlobalFlag(flag);
            if (global == null)
                return (NoFlag(flag), (0, 0, 0));
            var replacement = global.Clone();
            change(replacement);
            return (UiResponse.Success(), almaNet.ReplaceGlobalFlag(global, replacement));
        }
    }
}
