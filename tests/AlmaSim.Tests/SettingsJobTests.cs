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
        public void TheEngineSettingsReachTheSingleTrip()
        {
            const string run = "set SrcDropdown PitA\nset DstDropdown Crusher1\nset TruckDropdown Hauler\nclick RunButton\nwait 1\n" +
                "dump SimulationTemplate\n";
            string output = PlayerRun.Run(PitsAndCrusherWithTruck + "click unity-tab__header/Simulation\n" + run + "click EngineToggle\nset FloatPropertyField[17] 50\n" + run +
                "set FloatPropertyField[0] 20\nset FloatPropertyField[1] 4\n" + run + "quit\n");
            var runs = output.Split(new[] { "#SimulationTemplate" }, System.StringSplitOptions.None).Skip(1).Select(r => Rows("#SimulationTemplate" + r, "#SimulationTemplate")).ToArray();

            // with half the payload the loaded climb is quicker, the empty leg the same
            Assert.True(double.Parse(runs[1][0][11]) < double.Parse(runs[0][0][11]));
            Assert.Equal(runs[0][3][11], runs[1][3][11]);
            // the flat Haul1, loaded: up to the truck's 55 km/h; under a 20 km/h limit 963 m at 20 km/h, then 1.5 km/h per second to rest
            Assert.Equal("55.00", runs[0][1][9]);
            Assert.Equal("20.00", runs[2][1][9]);
            Assert.Equal((1000 - 37.04) / (20 / 3.6) / 60 + 20 / 1.5 / 60, double.Parse(runs[2][1][11]), 2);
            // the default rolling resistance reaches the segments imported before it changed
            Assert.All(runs[2], r => Assert.Equal("4", r[5]));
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
