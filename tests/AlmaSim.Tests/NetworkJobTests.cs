/*
 * Drives the Network tab's node and segment jobs in the player: each test builds one script of
 * clicks, set values and dumps, runs it with PlayerRun.Run and checks the text it prints. Nodes
 * and Segments are properties, so each read calls NewFile again. Paths on a line of their own
 * after a click are what the script types into the file dialog, and an empty line there stands for
 * a cancelled dialog. Lines of the form "path [Kind] (x, y, z) active" are scene dumps, with
 * positions in scene space rather than the file's coordinates.
 */
using System.IO;
using Xunit;
using static AlmaSim.Tests.JobSteps;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The network jobs of the Network tab through the player, behind the licence wizard: nodes and
    /// segments imported from CSV with the step wizards, exported, and the segment tree.
    /// </summary>
    public class NetworkJobTests
    {
        /// <summary>
        /// Three nodes; the Kind column holds text and is left unmapped in the tests.
        /// </summary>
        static string Nodes => NewFile("nodes.csv", "NodeName,Easting,Northing,RL,Kind\nPitA,0,0,100,Load\nCrusher1,3000,0,1100,Dump\nJ1,1000,2000,600,Junction\n");

        // S1 carries the flag Wet and is a trolley road
        static string Segments => NewFile("segs.csv", "SegId,SegName,Easting,Northing,RL,FLAG_Wet,ROAD_Trolley\n" +
            "S1,Ramp1,0,0,100,true,true\nS1,Ramp1,1000,2000,600,true,true\nS2,Haul1,1000,2000,600,false,false\nS2,Haul1,3000,0,1100,false,false\n");

        [Fact]
        public void ImportNodesPreviewsRefusesATextXAndDrawsTheNodesWithTheTypeUnmapped()
        {
            // NodeName (text) is first placed on xCoordinate, which must keep mapping's Next
            // disabled. After the right mapping the script goes forward to validation and back
            // twice, jumps tabs, and picks the file again before the final mapping and Finish, so
            // every step is visited out of order.
            string output = PlayerRun.Run(OpenNetwork + "click ImportNodesCsvButton\nclick impNod_mainSec_importSub_fldNodesBtn\n" + Nodes +
                "\ndump impNod_filePreview\nclick impNod_bottomSec_importNextBtn\n" + Place("impNod", "NodeName", "xCoordinate") +
                "dump StatusStageLabel\ndump impNod_bottomSec_mappingNextBtn\n" + Place("impNod", "NodeName", "nodeName", "Easting", "xCoordinate", "Northing", "yCoordinate", "RL", "zCoordinate") +
                "click impNod_bottomSec_mappingNextBtn\nclick impNod_bottomSec_validationBackBtn\nclick impNod_bottomSec_mappingBackBtn\nclick impNod_bottomSec_importNextBtn\n" +
                "click impNod_tabsSec_validationBtn\nclick impNod_bottomSec_mappingBackBtn\nclick impNod_filePreview_changeBtn\n" + Nodes + "\nclick impNod_tabsSec_mappingBtn\nclick impNod_bottomSec_importNextBtn\n" +
                Place("impNod", "NodeName", "nodeName", "Easting", "xCoordinate", "Northing", "yCoordinate", "RL", "zCoordinate") + Finish("impNod") + "scene\nquit\n");

            // going on from the file again, or choosing another, takes the later steps back until they are done anew
            Assert.DoesNotContain("User navigated to", output);
            // The preview names the picked file and counts three data rows; the header is not
            // counted.
            Assert.Contains("#impNod_filePreview_fileName \"nodes.csv\"", output);
            Assert.Contains("Rows: 3", output);
            Assert.Contains("Label \"Kind\"", output);
            // The share of numeric values in NodeName, which is what refuses it as X.
            Assert.Contains("Only 0 % of values are numeric", output);
            Assert.Contains("#impNod_bottomSec_mappingNextBtn \"Next\" [disabled]", output);
            Assert.Contains("3 nodes will be imported", output);
            // All three nodes are drawn, although Kind was never mapped.
            Assert.Contains("Network/PitA [Node] (0.00, 0.00, 0.00) active", output);
            Assert.Contains("Network/Crusher1 [Node] (3.00, 1.00, 0.00) active", output);
            Assert.Contains("Network/J1 [Node] (1.00, 0.50, 2.00) active", output);
        }

        [Fact]
        public void ImportSegmentsKeepsTheFileOnACancelledDialogAndDrawsAndListsTheSegments()
        {
            // The two tree rows at index 0 are expanded so the dump lists the nested groups.
            string output = PlayerRun.Run(OpenNetwork + ImportSegments(Segments) +
                "click SegmentVisibilityToggle\nset SegmentVisibility/0/0 true\nset SegmentVisibility/1/0 true\ndump SegmentVisibility\nscene\nquit\n");

            // Four rows, two per SegId, give two segments.
            Assert.Contains("2 segments (4 rows) will be imported", output);
            // A segment's scene object is named after its name and both endpoints in file
            // coordinates.
            Assert.Contains("Network/Segment Ramp1 (0 0 100)-(1000 2000 600) [Segment] (0.50, 0.25, 1.00) active", output);
            Assert.Contains("Network/Segment Haul1 (1000 2000 600)-(3000 0 1100) [Segment] (2.00, 0.75, 1.00) active", output);
            // road type, then group, then name
            Assert.Matches("\"Trolley\"[^\\[]*\\[1\\][^\\[]*\"Default\"[^\\[]*\\[2\\][^\\[]*\"Ramp1\"[^\\[]*\\[3\\][^\\[]*\"Standard\"", output);
        }

        [Fact]
        public void ExportWritesWhatImportsAgainUnchangedAndACancelWritesNothing()
        {
            // Each run writes into a new folder of its own, so the files compared at the end come
            // only from this run.
            string dir = PlayerRun.NewFolder();
            string n1 = Path.Combine(dir, "n1.csv"), s1 = Path.Combine(dir, "s1.csv"), n2 = Path.Combine(dir, "n2.csv"), s2 = Path.Combine(dir, "s2.csv");
            // The first two exports get an empty path, which cancels them. n1 and s1 are then
            // imported again with the mappings named after the exported headers and exported once
            // more as n2 and s2.
            string output = PlayerRun.Run(OpenNetwork + ImportNodes(Nodes) + "dump ExportNodesCsvButton\n" +
                ImportSegments(Segments) + "dump ExportSegmentsCsvButton\n" +
                $"click ExportNodesCsvButton\n\nclick ExportSegmentsCsvButton\n\n" +
                $"click ExportNodesCsvButton\n{n1}\nclick ExportSegmentsCsvButton\n{s1}\nwait 0.5\n" + ImportNodes(n1, "name", "x", "y", "z") + ImportSegments(s1, "id", "name", "x", "y", "z") +
                $"click ExportNodesCsvButton\n{n2}\nclick ExportSegmentsCsvButton\n{s2}\nwait 0.5\nclick unity-tab__header/Console\ndump ConsolePanel\nquit\n");

            // the export buttons wait for segments
            Assert.Contains("#ExportNodesCsvButton \"Export nodes\" [disabled]", output);
            // Removing "\r" lets the newline right after the label show that no [disabled] follows
            // it.
            Assert.Contains("#ExportSegmentsCsvButton \"Export segments\"\n", output.Replace("\r", ""));
            Assert.DoesNotContain("Cannot write", output);
            // PitA was a Load node in the file but comes out as Junction, since Kind was never
            // mapped.
            Assert.Contains("PitA,Junction,0,0,100", File.ReadAllText(n1));
            Assert.Contains("FLAG_Wet:FullAccess", File.ReadAllText(s1));
            // The second export matching the first shows that exporting and importing again
            // changes nothing.
            Assert.Equal(File.ReadAllText(n1), File.ReadAllText(n2));
            Assert.Equal(File.ReadAllText(s1), File.ReadAllText(s2));
        }

        [Fact]
        public void SegmentTreeHidesShowsSelectsAndIsolates()
        {
            string output = PlayerRun.Run(OpenNetwork + ImportSegments(Segments) +
                "click SegmentVisibilityToggle\nset SegmentVisibility/0/1 false\nscene\nset SegmentVisibility/0/1 true\nscene\n" +
                "select SegmentVisibility 1\ndump SegmentNameLabel\ndblclick Trolley\nscene\ndblclick Trolley\nscene\nquit\n");

            // Scenes splits the output into the scene dumps in the order the script asked for
            // them.
            string[] scenes = Scenes(output);
            // untick Trolley, tick it again, isolate the selected Trolley, show all
            Assert.Contains("Segment Ramp1 (0 0 100)-(1000 2000 600) [Segment] (0.50, 0.25, 1.00) inactive", scenes[0]);
            Assert.Contains("Haul1 (1000 2000 600)-(3000 0 1100) [Segment] (2.00, 0.75, 1.00) active", scenes[0]);
            // After the row is ticked again, no segment is inactive.
            Assert.DoesNotMatch(@"\[Segment\][^\n]*inactive", scenes[1]);
            // Selecting tree row 1 shows Haul1 as the chosen segment before the double click.
            Assert.Contains("#SegmentNameLabel \"Haul1\"", output);
            // The first double click on Trolley hides Haul1 and leaves Ramp1 active.
            Assert.Contains("Haul1 (1000 2000 600)-(3000 0 1100) [Segment] (2.00, 0.75, 1.00) inactive", scenes[2]);
            Assert.Contains("Ramp1 (0 0 100)-(1000 2000 600) [Segment] (0.50, 0.25, 1.00) active", scenes[2]);
            // The second double click shows every segment again.
            Assert.Contains("Haul1 (1000 2000 600)-(3000 0 1100) [Segment] (2.00, 0.75, 1.00) active", scenes[3]);
        }
    }
}
