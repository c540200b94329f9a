using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AlmaSim.Tests
{
    /// <summary>The panels, the console, the settings panels and the window buttons, tried behind the licence wizard.</summary>
    public class PanelJobTests
    {
        private static float[] Sizes(string output, string name, int index) =>
            Regex.Matches(output, "^" + name + " (.+)$", RegexOptions.Multiline).Cast<Match>()
                .Select(m => float.Parse(m.Groups[1].Value.Split(' ')[index], CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void LeftAndRightPanelsShowOnlyTheChosenPart()
        {
            string output = PlayerRun.Run("wait 1\nclick CollapseMainLeftButton\nclick ShrinkMainLeftButton\nclick SimulatorToggle\ndump MainLeft\n"
                + "click CollapseMainLeftButton\ndump MainLeft\n"
                + "click CameraToggle\nclick EngineToggle\nset FloatPropertyField 90\nclick FlagsToggle\nclick EngineToggle\ndump MainRight\n"
                + "click EngineToggle\ndump MainRight\nquit\n");
            string[] parts = output.Split(new[] { "VisualElement #MainLeft\n", "VisualElement #MainRight\n" }, System.StringSplitOptions.None);

            Assert.Contains("Label \"Simulator\"\n  VisualElement #SimulatorElements\n", parts[1]);
            Assert.Contains("VisualElement #HomeElements [hidden]", parts[1]);
            Assert.DoesNotContain("SimulatorToggle", parts[2]);
            // one panel at a time with its header; the engine rows once, keeping an edited value
            Assert.Contains("Label #MainRightHeaderLabel \"Engine\"", parts[3]);
            Assert.Contains("VisualElement #CameraProperties [hidden]", parts[3]);
            Assert.Contains("'Payload % of Nominal' = 90", parts[3]);
            Assert.Single(Regex.Matches(parts[3], "Network Defaults"));
            Assert.DoesNotContain("MainRightHeaderLabel", parts[4]);
        }

        [Fact]
        public void BottomPanelResizesCollapsesAndItsConsoleFiltersAndClears()
        {
            string output = PlayerRun.Run("wait 1\nclick Console\nbounds MainBottom\n"
                + "pointer MainBottomResizer down 100 700\npointer MainBottomResizer move 100 600\npointer MainBottomResizer up 100 600\nbounds MainBottom\n"
                + "click EngineToggle\nbounds MainRight\npointer MainRightResizer down 500 500\npointer MainRightResizer move 400 500\npointer MainRightResizer up 400 500\nbounds MainRight\n"
                + "click errorToggle\nclick warningToggle\ndump ConsolePanel\nclick ClearConsoleButton\ndump ConsolePanel\n"
                + "click unity-tab__header\ndump MainBottomResizer\nbounds MainBottom\nbounds unity-tab__header\nclick unity-tab__header\nbounds MainBottom\nquit\n");

            float[] heights = Sizes(output, "MainBottom", 3), widths = Sizes(output, "MainRight", 2);
            // a 100 px drag makes the panel 100 px taller; collapsed then expanded, it has that height again
            Assert.Equal(heights[0] + 100, heights[1], 1);
            Assert.Equal(heights[1], heights[3], 1);
            Assert.True(widths[1] > widths[0] + 50, string.Join(" ", widths));
            // collapsed, the panel is as high as its tab header
            Assert.Equal(Sizes(output, "unity-tab__header", 3).Single(), heights[2]);
            // errors (the window title's failure among them) and warnings hidden, then all cleared
            int first = output.IndexOf("ScrollView #ConsolePanel"), second = output.IndexOf("ScrollView #ConsolePanel", first + 1);
            string filtered = output.Substring(first, second - first);
            Assert.Contains("rows: 2", filtered);
            Assert.Matches(@"\d\d:\d\d:\d\d \| Information message", filtered);
            Assert.Contains("| Successfully loaded console", filtered);
            Assert.Contains("rows: 0", output.Substring(second));
            Assert.Contains("VisualElement #MainBottomResizer [hidden]", output);
        }

        [Fact]
        public void ColourPickerChangesTheMaterialAndTheWindowButtonsCallTheWindow()
        {
            string output = PlayerRun.Run("wait 1\nclick CameraToggle\nclick PointsButton\nset HexField 00FF00FF\nclick OkBut\ndump ColorWheelPanel\n"
                + "click SegmentsButton\ndump HexField\nset HexField FF0000FF\nclick CancelBut\nclick SegmentsButton\ndump HexField\nclick CancelBut\nclick PointsButton\ndump HexField\n"
                + "pointer ColourWheel down 0% 0%\npointer PreviewPanel move 100% 0%\npointer PreviewPanel up 100% 0%\npointer PreviewPanel down 62.5% 0%\npointer PreviewPanel move 62.5% 0%\n"
                + "pointer PreviewPanel up 62.5% 0%\nbounds Pointer\nbounds SatBriPicker\ndump HexField\nclick OkBut\nclick PointsButton\nbounds Pointer\nbounds SatBriPicker\ndump HexField\n"
                + "click MaximiseApplicationButton\nclick MinimiseApplicationButton\nclick ExitApplicationButton\ndump\n");

            Assert.Contains("VisualElement #ColorWheelPanel [hidden]", output);
            Assert.Matches(@"HexField 'Hex' = (?!00FF00FF)\w+\n(.*\n)*.*HexField 'Hex' = 00FF00FF\n", output);
            // a cancelled edit gives the material back the colour the picker opened with
            string[] hex = Regex.Matches(output, @"HexField 'Hex' = (\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(hex[0], hex[1]);
            // the hue drag goes on over the box to the strip's end; reopened, the colour keeps its markers and its hex
            string[] marks = Regex.Matches(output, @"^(Pointer|SatBriPicker|TextField #HexField) .*$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Value).Skip(3).ToArray();
            Assert.StartsWith("Pointer 1892 ", marks[0]);
            Assert.Equal(marks.Take(3), marks.Skip(3));
            Assert.Contains("Exception: System.EntryPointNotFoundException", output);
            Assert.Contains("MaximumButton_clicked", output);
            Assert.Contains("MinimiseButton_clicked", output);
            // Exit quits: the last dump never runs
            Assert.DoesNotContain("PanelRoot", output);
        }
    }
}
