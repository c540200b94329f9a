/*
 * Tests the haulage network core through UiHelper calls alone, without the player: reading segment
 * and node CSV files through column mappings, exporting a network and importing it again
 * unchanged, and the rules for global flags, locations and segment removal. Dump turns a whole
 * network into text in a fixed order, so two networks compare as plain strings. Each test makes
 * its own helper and network, so nothing carries over between tests.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.IO;
using ALMACore.UiHelper;
using Xunit;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace AlmaSim.Tests
{
    public class NetworkCoreTests : CoreBuild
    {
        /// <summary>
        /// Every call below gets a new flag instance, so the core must find flags by their fields
        /// and not by reference; the type defaults to FullAccess, as it does for a FLAG_ column
        /// that names no type.
        /// </summary>
        private static HaulSegmentRestrictionFlag Flag(string name, int index, HaulSegmentGeneralAccessFlagType type = HaulSegmentGeneralAccessFlagType.FullAccess)
            => new HaulSegmentRestrictionFlag { FlagName = name, FlagType = type, GlobalIndex = index };

        /// <summary>
        /// Everything the network holds, in a fixed order, as text.
        /// </summary>
        private static string Dump(AlmaNet net)
        {
            // Segments sort by From then To and junctions by Point, so the order they were added
            // in does not matter; global flags keep their stored order, so that order must survive
            // a round trip too. Each segment line carries name, group, GeneratedBy, road type,
            // rolling resistance and flags with their types.
            return string.Join("\n", net.Segments.OrderBy(s => s.From).ThenBy(s => s.To).Select(s =>
                    $"{s.From}-{s.To} {s.Name.Name}/{s.Name.GroupName}/{s.Name.GeneratedBy} {s.RoadType} {s.RollingResistance} [{string.Join(",", s.Flags.Select(f => f.FlagName + ":" + f.FlagType))}]")
                .Concat(net.Junctions.OrderBy(j => j.Point).Select(j => j.ToString()))
                .Concat(net.GlobalFlags.Select(f => f.FlagName + ":" + f.FlagType)));
        }

        [Fact]
        public async Task SegmentsCsv_ReadsMappedColumnsAndFlagAndRoadTypeColumns_AndRefusesBadFiles()
        {
            var helper = new UiHelper();
            // The mapping names are lower case while the headers are mixed case, so column
            // matching ignores case; the two prefixes pick out the FLAG_ and ROAD_ columns.
            var map = new SegmentMappings("segid", "label", "east", "north", "rl", HaulSegmentRestrictionFlag.FlagPrefix, HaulSegmentRoadTypeFlag.FlagPrefix);
            // Rows sharing a SegID make one segment from its first point to its last. Ramp ends at
            // east 100.00049 and Road starts at 100, a difference of 0.00049, yet the two are one
            // point (two neighbours at the end of the test). FLAG_Wet:Loaded gives type Loaded
            // after the colon, and yes/no, 1/0 and true/false all count as flag values.
            var good = WriteFile("good.csv",
                "SegID,Label,East,North,RL,FLAG_Wet:Loaded,FLAG_Ore,ROAD_Trolley\n" +
                "A,Ramp,0,0,0,yes,0,true\n" +
                "A,Ramp,100.00049,0,10,yes,0,true\n" +
                "B,Road,100,0,10,no,1,false\n" +
                "B,Road,200,0,10,no,1,false\n");
            var (resp, net) = await helper.UIHelper_IO_GetAlmaNetworkFromFile(good, map, null, null);
            Assert.True(resp.OK, resp.Message);
            // Global flags take their indices from column order, 0 then 1.
            Assert.Equal(new[] { "Wet:Loaded:0", "Ore:FullAccess:1" }, net.GlobalFlags.Select(f => $"{f.FlagName}:{f.FlagType}:{f.GlobalIndex}"));
            // The endpoints are given in reverse of the file order and the segment is still found,
            // so lookup ignores direction.
            var ramp = net.GetSegment(P(100, 0, 10), P(0, 0, 0));
            Assert.Equal("Ramp", ramp.Name.Name);
            Assert.Equal(SegmentRoadType.Trolley, ramp.RoadType);
            Assert.Equal(new[] { "Wet" }, ramp.Flags.Select(f => f.FlagName));
            var road = net.GetSegment(P(100, 0, 10), P(200, 0, 10));
            Assert.Equal(new[] { "Ore" }, road.Flags.Select(f => f.FlagName));
            Assert.Equal(SegmentRoadType.Standard, road.RoadType);
            Assert.Equal(2, net.GetConnectedPoints(P(100, 0, 10)).Length);

            // A mapped column missing from the header refuses the file, and the message names that
            // column.
            var noNorth = WriteFile("nonorth.csv", "SegID,Label,East,RL\nA,Ramp,0,0\n");
            (resp, net) = await helper.UIHelper_IO_GetAlmaNetworkFromFile(noNorth, map, null, null);
            Assert.False(resp.OK);
            Assert.Contains("north", resp.Message);

            var badRow = WriteFile("badrow.csv", "SegID,Label,East,North,RL\nA,Ramp,0,0,0\nA,Ramp,1o0,0,0\n");
            (resp, net) = await helper.UIHelper_IO_GetAlmaNetworkFromFile(badRow, map, null, null);
            Assert.False(resp.OK);
            Assert.Contains("Line 3", resp.Message);

            // A flag value that is not one of the accepted words refuses the whole file.
            var badFlag = WriteFile("badflag.csv", "SegID,Label,East,North,RL,FLAG_Wet\nA,Ramp,0,0,0,maybe\nA,Ramp,1,0,0,maybe\n");
            Assert.False((await helper.UIHelper_IO_GetAlmaNetworkFromFile(badFlag, map, null, null)).Response.OK);

            // SegID A has a single row and so only one point, which makes no segment.
            var oneRow = WriteFile("onerow.csv", "SegID,Label,East,North,RL\nA,Ramp,0,0,0\n");
            Assert.False((await helper.UIHelper_IO_GetAlmaNetworkFromFile(oneRow, map, null, null)).Response.OK);

            // One bad row refuses the whole node file; the valid Pit row is not returned either.
            var nodes = WriteFile("nodes.csv", "Name,Kind,E,N,Z\nPit,Load,0,0,0\nMill,nonsense,1,2,x\n");
            var read = await helper.UIHelper_IO_GetAlmaLocationsFromFile(nodes, new NodeMappings("name", "kind", "e", "n", "z"), null, null);
            Assert.False(read.Response.OK);
            Assert.Empty(read.locations);
        }

        [Fact]
        public async Task ExportedCsvFiles_ImportAsTheSameNetwork()
        {
            // Fractional and negative coordinates check that number formatting survives the
            // export.
            var a = P(0, 0, 0);
            var b = P(10.5, 0, -2);
            var c = P(10.5, 20.25, 1);
            var helper = await NetworkOf((a, b), (b, c));
            // The comma in the name checks CSV quoting. The Unused flag is on no segment but must
            // still come back, because Dump lists global flags.
            Assert.True(helper.UIHelper_AddGlobalAlmaFlag(Flag("Wet, slippery", 0, HaulSegmentGeneralAccessFlagType.Loaded), null).Item2);
            Assert.True(helper.UIHelper_AddGlobalAlmaFlag(Flag("Unused", 1), null).Item2);
            // The flag is set on (b, a), against the segment's direction, and road type and
            // rolling resistance go the same way, so every setter accepts either order.
            Assert.True(helper.UIHelper_SetAlmaFlag((b, a), Flag("Wet, slippery", 0, HaulSegmentGeneralAccessFlagType.Loaded), true, null).OK);
            Assert.True(helper.UIHelper_SetAlmaSegmentRoadType((b, c), SegmentRoadType.Trolley, null).OK);
            Assert.True(helper.UIHelper_SetAlmaSegmentRollingResistance((c, b), 0.035, null).OK);
            // The name has embedded double quotes, which the CSV writer has to escape.
            Assert.True(helper.UIHelper_SetAlmaSegmentName((a, b), new AlmaNet.AlmaSegmentName("Main \"ramp\"", "Pit 1", "user"), null).OK);
            Assert.True(helper.UIHelper_PromoteAlmaPoint(a, "Bench 3", LocationType.BenchExit, null).OK);
            // A location at a point on no segment must also be exported and read back.
            Assert.True(helper.UIHelper_PromoteAlmaPoint(P(5, 5, 5), "ROM", LocationType.Stockpile, null).OK);
            var original = (await helper.UIHelper_GetCurrentProject(true)).Project.Data.AlmaNetworkProfiles[0];

            var segments = Path.Combine(dir, "segments.csv");
            var nodes = Path.Combine(dir, "nodes.csv");
            Assert.True((await AlmaTextFileImportExport.WriteAlmaSegmentsCsvFile(segments, original, null, null)).OK);
            Assert.True((await AlmaTextFileImportExport.WriteAlmaNodesCsvFile(nodes, original, null, null)).OK);

            var reader = new UiHelper();
            // Default mappings must match the headers the writers produce, since nothing is mapped
            // by hand.
            var (resp, net) = await reader.UIHelper_IO_GetAlmaNetworkFromFile(segments, new SegmentMappings(), null, null);
            Assert.True(resp.OK, resp.Message);
            var locations = await reader.UIHelper_IO_GetAlmaLocationsFromFile(nodes, new NodeMappings(), null, null);
            Assert.True(locations.Response.OK, locations.Response.Message);
            // The network and the locations load together into the reader's current project, which
            // is then dumped for comparison.
            Assert.True((await reader.UIHelper_IO_LoadAlmaHaulageNetworkAsync(locations.locations, net, null, null)).OK);

            Assert.Equal(Dump(original), Dump((await reader.UIHelper_GetCurrentProject(true)).Project.Data.AlmaNetworkProfiles[0]));
        }

        [Fact]
        public async Task FlagAndLocationRules()
        {
            var a = P(0, 0, 0);
            var b = P(1, 0, 0);
            var helper = await NetworkOf((a, b));

            // An empty flag list starts at index 0.
            Assert.Equal(0, helper.UIHelper_GetNextGlobalFlagIndex(null).Item2);
            Assert.True(helper.UIHelper_AddGlobalAlmaFlag(Flag("One", 0), null).Item2);
            // Indices may skip values: 3 is accepted with only 0 taken.
            Assert.True(helper.UIHelper_AddGlobalAlmaFlag(Flag("Three", 3), null).Item2);
            // An index already in use is refused, and so is a negative one on the next line.
            Assert.False(helper.UIHelper_AddGlobalAlmaFlag(Flag("Again", 3), null).Item2);
            Assert.False(helper.UIHelper_AddGlobalAlmaFlag(Flag("Unindexed", -1), null).Item2);
            // The next index is one past the highest in use: 3 + 1 = 4.
            Assert.Equal(4, helper.UIHelper_GetNextGlobalFlagIndex(null).Item2);

            Assert.True(helper.UIHelper_SetAlmaFlag((a, b), Flag("Three", 3), true, null).OK);
            var (resp, counts) = helper.UIHelper_ChangeAlmaGlobalFlagName(Flag("Three", 3), "Wet", null);
            Assert.True(resp.OK);
            Assert.Equal((1, 1, 1), counts);
            // The renamed flag is found on the segment under its new name, asked for in reverse
            // direction.
            Assert.Equal(new[] { true }, helper.UIHelper_GetAlmaSegmentFlagEnabledList(new[] { (b, a) }, Flag("Wet", 3), null).Item2);
            Assert.True(helper.UIHelper_RemoveAlmaGlobalFlag(Flag("Wet", 3), null).Item2);
            // Removing a global flag also clears it from every segment that had it.
            Assert.Equal(new[] { false }, helper.UIHelper_GetAlmaSegmentFlagEnabledList(new[] { (a, b) }, Flag("Wet", 3), null).Item2);
            // With only "One" at index 0 left, the next index falls back to 0 + 1 = 1.
            Assert.Equal(1, helper.UIHelper_GetNextGlobalFlagIndex(null).Item2);

            var lone = P(9, 9, 9);
            Assert.True(helper.UIHelper_PromoteAlmaPoint(a, "Pit", LocationType.BenchExit, null).OK);
            Assert.True(helper.UIHelper_PromoteAlmaPoint(lone, "Crusher", LocationType.Crusher, null).OK);
            // A location on a segment's end is only downgraded: removed is false, no junction is
            // left at a, and the segment to b stays.
            var (downgrade, removed) = helper.UIHelper_RemoveLocation(a, null);
            Assert.True(downgrade.OK);
            Assert.False(removed);
            Assert.Null(helper.UIHelper_GetJunctionAtPoint(a, null).Item2);
            Assert.Equal(new[] { b }, helper.UIHelper_GetAlmaSegmentsAt(a, null).Item2);
            (downgrade, removed) = helper.UIHelper_RemoveLocation(lone, null);
            Assert.True(removed);
            // The lone crusher was on no segment, so it was removed outright, and a second removal
            // of it fails.
            Assert.False(helper.UIHelper_RemoveLocation(lone, null).Item1.OK);
            // The segment is removed with its endpoints in reverse order, which leaves a with no
            // segments.
            Assert.True(helper.UIHelper_RemoveJoinedAlmaSegment(b, a, null).OK);
            Assert.Empty(helper.UIHelper_GetAlmaSegmentsAt(a, null).Item2);
        }
    }
}
