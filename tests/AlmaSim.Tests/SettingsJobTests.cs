using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The tooltip, the engine settings and a flag's Enable through the player: the licence wizard
    /// gives its place to an import wizard, which leaves none open once done; a network imported
    /// with the step wizards and a truck from the editor.
    /// </summary>
    public class SettingsJobTests
    {
        static string Csv(string name, string text)
        {
            string path = Path.Combine(PlayerRun.NewFolder(), name);
            File.WriteAllText(path, text);
            return path;
        }

        static string Place(string prefix, params string[] columnThenField) => string.Concat(Enumerable.Range(0, columnThenField.Length / 2)
            .Select(i => $"click {columnThenField[2 * i]}\nclick {prefix}_field_{columnThenField[2 * i + 1]}_dropZone\n"));

        static string Finish(string prefix) => $"click {prefix}_bottomSec_mappingNextBtn\nwait 0.5\nclick {prefix}_bottomSec_validationFinishBtn\nwait 0.5\n";

        // PitA climbs to J1, then flat to Crusher1; PitB reaches J1 only by Wet1, which the flag Wet closes both ways
        static string Network => "wait 2\nclick unity-tab__header/Network\nclick ImportNodesCsvButton\nclick impNod_mainSec_importSub_fldNodesBtn\n" +
            Csv("nodes.csv", "NodeName,Easting,Northing,RL\nPitA,0,0,100\nJ1,1000,0,150\nCrusher1,2000,0,150\nPitB,1000,1000,150\n") + "\nclick impNod_bottomSec_importNextBtn\n" +
            Place("impNod", "NodeName", "nodeName", "Easting", "xCoordinate", "Northing", "yCoordinate", "RL", "zCoordinate") + Finish("impNod") +
            "click ImportSegmentsCsvButton\nclick impSeg_mainSec_importSub_fldSegmentsBtn\n" +
            Csv("segs.csv", "SegId,SegName,Easting,Northing,RL,FLAG_Wet:Both\nS1,Ramp1,0,0,100,false\nS1,Ramp1,1000,0,150,false\n" +
                "S2,Haul1,1000,0,150,false\nS2,Haul1,2000,0,150,false\nS3,Wet1,1000,1000,150,true\nS3,Wet1,1000,0,150,true\n") +
            "\nclick impSeg_bottomSec_importNextBtn\n" +
            Place("impSeg", "SegId", "segmentId", "SegName", "segmentName", "Easting", "xCoordinate", "Northing", "yCoordinate", "RL", "zCoordinate") + Finish("impSeg") +
            "click unity-tab__header/Equipment\nclick AddTruckButton\nset TruckNameField Hauler\nclick OkButton\nwait 0.3\n";

        [Fact]
        public void HoveringAnElementWithATooltipShowsItBelowThePointerAfterHalfASecond()
        {
            string output = PlayerRun.Run("wait 2\nclick unity-tab__header/Network\nclick ImportSegmentsCsvButton\nclick impSeg_bottomSec_importCancelBtn\nwait 0.5\n" +
                "bounds ToolsRedoButton\npointer ToolsRedoButton move 50% 50%\nwait 0.1\ndump Tooltip\nwait 0.6\ndump Tooltip\nbounds Tooltip\nquit\n").Replace("\r", "");

            Assert.Contains("ToolsRedoButton 0 18 1920 18\n", output);
            string[] tips = output.Split(new[] { "VisualElement #Tooltip" }, System.StringSplitOptions.None);
            Assert.StartsWith(" [hidden]", tips[1]);
            Assert.StartsWith("\n  Label #TooltipLabel \"Redo (Ctrl+Y)\"", tips[2]);
            Assert.Contains("\nTooltip 960 48 ", output);
        }

        [Fact]
        public void TheEngineSpeedLimitReachesTheSingleTrip()
        {
            const string run = "set SrcDropdown PitA\nset DstDropdown Crusher1\nset TruckDropdown Hauler\nclick RunButton\nwait 1\n" +
                "dump SimulationTemplate\n";
            string output = PlayerRun.Run(Network + "click unity-tab__header/Simulation\n" + run + "click EngineToggle\nset FloatPropertyField[0] 20\n" + run + "quit\n");

            // the flat Haul1, loaded: max speed and minutes
            var haul = Regex.Matches(output, @"Label ""Haul1""\s+Label ""Loaded""(?:\s+Label ""[^""]*""){6}\s+Label ""([^""]*)""\s+Label ""[^""]*""\s+Label ""([^""]*)""")
                .Cast<Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value);
            Assert.Equal(new[] { "55.00 1.090909", "20.00 3.000000" }, haul);
        }

        [Fact]
        public void EnablingAFlagClosesItsSegmentsToTheMinePlanRowsRoute()
        {
            string route = "dblclick PitB 1\nwait 1\nscene\n";
            string output = PlayerRun.Run(Network + "click Mine Plan\nclick loadMinePlanButton\n" +
                Csv("plan.csv", "Source,Destination,Start,End,Tonnes\nPitA,Crusher1,2024-01-01,2024-01-31,1000\nPitB,Crusher1,2024-01-01,2024-01-31,500\n") +
                "\nwait 1\n" + string.Concat(Enumerable.Range(0, 5).Select(i => $"drag inputListview/Source {i} outputColumnListview/Source {i}\n")) +
                "click OkButton\nwait 2\nclick validateLocationsButton\nwait 1\n" + route +
                "click FlagsToggle\nset Flags/ListViewContainer/0/0 true\nwait 0.3\n" + route + "dblclick Flags/ListViewContainer 0\nwait 0.3\n" + route + "quit\n");

            string[] scenes = output.Split(new[] { "ALMAManager [" }, System.StringSplitOptions.None);
            Assert.Matches(@"Segment Wet1 [^\n]*\[Segment\][^\n]* Path ", scenes[1]);
            Assert.DoesNotMatch(@"Segment \w+ [^\n]*\[Segment\][^\n]* Path ", scenes[2]);
            Assert.Matches(@"Segment Wet1 [^\n]*\[Segment\][^\n]* Path ", scenes[3]);
        }
    }
}
