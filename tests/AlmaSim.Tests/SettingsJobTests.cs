using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static AlmaSim.Tests.JobSteps;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The tooltip, the engine settings and a flag's Enable through the player: the licence wizard
    /// gives its place to an import wizard, which leaves none open once done; a network imported
    /// with the step wizards and a truck from the editor.
    /// </summary>
    public class SettingsJobTests
    {
        [Fact]
        public void HoveringAnElementWithATooltipShowsItBelowThePointerAfterHalfASecond()
        {
            string output = PlayerRun.Run(OpenNetwork + "click ImportSegmentsCsvButton\nclick impSeg_bottomSec_importCancelBtn\nwait 0.5\n" +
                "bounds ToolsRedoButton\npointer ToolsRedoButton move 50% 50%\nwait 0.1\ndump Tooltip\nwait 0.6\ndump Tooltip\nbounds Tooltip\n" +
                "pointer MaximiseApplicationButton move 50% 50%\nwait 0.6\ndump Tooltip\nquit\n").Replace("\r", "");

            Assert.Contains("ToolsRedoButton 0 18 1920 18\n", output);
            string[] tips = output.Split(new[] { "VisualElement #Tooltip" }, System.StringSplitOptions.None);
            Assert.StartsWith(" [hidden]", tips[1]);
            Assert.StartsWith("\n  Label #TooltipLabel \"Redo (Ctrl+Y)\"", tips[2]);
            // a left panel button over the scene shows its own
            Assert.StartsWith("\n  Label #TooltipLabel \"Maximise\"", tips[3]);
            Assert.Contains("\nTooltip 960 48 ", output);
        }

        [Fact]
        public void TheEngineSpeedLimitReachesTheSingleTrip()
        {
            const string run = "set SrcDropdown PitA\nset DstDropdown Crusher1\nset TruckDropdown Hauler\nclick RunButton\nwait 1\n" +
                "dump SimulationTemplate\n";
            string output = PlayerRun.Run(PitsAndCrusherWithTruck + "click unity-tab__header/Simulation\n" + run + "click EngineToggle\nset FloatPropertyField[0] 20\n" + run + "quit\n");

            // the flat Haul1, loaded: max speed and minutes
            var haul = Regex.Matches(output, @"Label ""Haul1""\s+Label ""Loaded""(?:\s+Label ""[^""]*""){6}\s+Label ""([^""]*)""\s+Label ""[^""]*""\s+Label ""([^""]*)""")
                .Cast<Match>().Select(m => m.Groups[1].Value + " " + m.Groups[2].Value);
            Assert.Equal(new[] { "55.00 1.090909", "20.00 3.000000" }, haul);
        }

        [Fact]
        public void EnablingAFlagClosesItsSegmentsToTheMinePlanRowsRoute()
        {
            string route = "dblclick PitB 1\nwait 1\nscene\n";
            string output = PlayerRun.Run(PitsAndCrusherWithTruck + LoadMinePlan(NewFile("plan.csv",
                "Source,Destination,Start,End,Tonnes\nPitA,Crusher1,2024-01-01,2024-01-31,1000\nPitB,Crusher1,2024-01-01,2024-01-31,500\n")) +
                "click validateLocationsButton\nwait 1\n" + route +
                "click FlagsToggle\nset Flags/ListViewContainer/0/0 true\nwait 0.3\n" + route + "dblclick Flags/ListViewContainer 0\nwait 0.3\n" + route + "quit\n");

            string[] scenes = Scenes(output);
            Assert.Matches(@"Segment Wet1 [^\n]*\[Segment\][^\n]* Path ", scenes[0]);
            Assert.DoesNotMatch(@"Segment \w+ [^\n]*\[Segment\][^\n]* Path ", scenes[1]);
            Assert.Matches(@"Segment Wet1 [^\n]*\[Segment\][^\n]* Path ", scenes[2]);
        }
    }
}
