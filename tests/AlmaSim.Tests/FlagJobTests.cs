/*
 * Drives the player by script through PlayerRun.Run and reads its text output. Each test opens a
 * project and works the Flags table with click, set, select and key commands. It then checks the
 * rows of the dumps, the scene listings or the saved project JSON. Rows reads only the last Flags
 * dump in the text it is given. So when a script dumps Flags more than once, the tests cut the
 * output at the last "VisualElement #Flags" to reach the earlier dumps.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using static AlmaSim.Tests.JobSteps;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The restriction flag jobs of the right panel's Flags view through the player, behind the
    /// licence wizard: on a new project, or on segments imported from CSV.
    /// </summary>
    public class FlagJobTests
    {
        /// <summary>
        /// A set command names a cell as Table/row/column. Column 0 is the enable toggle, 1 the
        /// name field, 2 the type dropdown and 3 the show toggle. Rows prints them as name, type,
        /// enabled, shown, so a new flag reads "New Flag FullAccess false false".
        /// </summary>
        private const string Table = "Flags/ListViewContainer";

        /// <summary>
        /// Opens the file menu; scripts repeat it before each project command such as New or Save
        /// As.
        /// </summary>
        private const string ProjectWizard = "click HomeFileButton\nwait 0.5\n";

        /// <summary>
        /// Waits past startup, collapses the left panel, starts a new project from Home and
        /// switches to the Flags view.
        /// </summary>
        private const string NewProject = "wait 1\nclick CollapseMainLeftButton\nclick HomeToggle\n" + ProjectWizard +
            "click btnNewProject\nwait 1\nclick FlagsToggle\n";

        /// <summary>The rows of the last "dump Flags": name, type, enabled and shown.</summary>
        private static string[] Rows(string output) =>
            Regex.Matches(output.Substring(output.LastIndexOf("VisualElement #Flags")),
                @"Toggle = (\w+)\s+Label ""Active""\s+TextField = ([^\n]*)\n\s+DropdownField = (\w+)[^\n]*\n\s+Toggle = (\w+)")
            .Cast<Match>().Select(m => $"{m.Groups[2].Value.Trim()} {m.Groups[3].Value} {m.Groups[1].Value} {m.Groups[4].Value}").ToArray();

        [Fact]
        public void AddGivesTheNextGlobalIndexAndListsTheFlagInTheSegmentMenu()
        {
            string file = Path.Combine(PlayerRun.NewFolder(), "flags.almasim");
            // Adds twice, removes the selected first row and adds again, then saves to a file so
            // GlobalIndex can be read back from the JSON.
            string output = PlayerRun.Run(NewProject + $"click add\nclick add\nselect {Table} 0\nclick remove\nclick add\nwait 0.3\n" +
                $"dump Flags\ndump FlagListContainer\n{ProjectWizard}click btnSaveAsProject\n{file}\nwait 0.5\nquit\n");

            Assert.Equal(new[] { "New Flag FullAccess false false", "New Flag FullAccess false false" }, Rows(output));
            // The FlagListContainer dump holds one toggle named from #flag per flag, so there are
            // two.
            Assert.Equal(2, Regex.Matches(output, "Toggle #flag").Count);
            var flags = JObject.Parse(File.ReadAllText(file))["data"]["networks"][0]["flags"];
            Assert.Equal(new[] { 1, 2 }, flags.Select(f => (int)f["GlobalIndex"]));
        }

        [Fact]
        public void RemoveDropsTheFlagAndUndoBringsItBack()
        {
            // WetRampAndHaul brings a flag named Wet, listed first, so select 0 removes Wet. Flags
            // is dumped after the remove, after Undo and after Redo. A scene listing is taken with
            // Wet shown between the Undo and the Redo.
            string output = PlayerRun.Run(OpenNetwork + ImportSegments(WetRampAndHaul) + $"click FlagsToggle\nclick add\nwait 0.3\nselect {Table} 0\nclick remove\nwait 0.3\ndump Flags\n" +
                $"key Undo\nwait 0.5\ndump Flags\nset {Table}/0/3 true\nwait 0.3\nscene\nkey Redo\nwait 0.5\ndump Flags\nquit\n");

            string afterUndo = output.Substring(0, output.LastIndexOf("VisualElement #Flags"));
            // Cutting at the last and then the next-to-last dump leaves the Undo dump, then the
            // remove dump, last in each string.
            string afterRemove = afterUndo.Substring(0, afterUndo.LastIndexOf("VisualElement #Flags"));
            Assert.Equal(new[] { "New Flag FullAccess false false" }, Rows(afterRemove));
            Assert.Equal(new[] { "Wet FullAccess false false", "New Flag FullAccess false false" }, Rows(afterUndo));
            // the undone removal gives the flag back to the segment that carried it, and the redo takes it away again
            Assert.Matches(@"Segment Ramp1 [^\n]* active Flagged Segment", Scenes(output)[0]);
            Assert.Equal(new[] { "New Flag FullAccess false false" }, Rows(output));
        }

        [Fact]
        public void RenameToAnotherFlagsNameIsRefusedAndTheRowKeepsItsFlag()
        {
            // Row 1 becomes Mud and row 0 Ore, then renaming row 1 to "ore" is refused, so the
            // name check ignores case. Removing row 1 then drops Mud, and the two Undos take back
            // the remove and the rename to Ore.
            string output = PlayerRun.Run(NewProject + $"click add\nclick add\nwait 0.3\nset {Table}/1/1 Mud\nset {Table}/0/1 Ore\nset {Table}/1/1 ore\nwait 0.3\n" +
                $"dump MessageLabel\ndump Flags\nselect {Table} 1\nclick remove\nwait 0.3\ndump Flags\ndump FlagListContainer/Ore\n" +
                "key Undo\nwait 0.5\nkey Undo\nwait 0.5\ndump Flags\nquit\n");

            Assert.Contains("Another flag is named ore", output);
            string beforeUndo = output.Substring(0, output.LastIndexOf("VisualElement #Flags"));
            string beforeRemove = beforeUndo.Substring(0, beforeUndo.LastIndexOf("VisualElement #Flags"));
            Assert.Equal(new[] { "Ore FullAccess false false", "Mud FullAccess false false" }, Rows(beforeRemove));
            // the refused row still holds the core's flag, so it can be removed
            Assert.Equal(new[] { "Ore FullAccess false false" }, Rows(beforeUndo));
            // the refused rename is on no history: the Undo after the remove's takes back the rename to Ore
            Assert.Equal(new[] { "New Flag FullAccess false false", "Mud FullAccess false false" }, Rows(output));
            // the segment context menu lists the new name
            Assert.DoesNotContain("no element", output);
        }

        [Fact]
        public void RetypeChangesTheRowAndItsFlagAndOffersEveryType()
        {
            // The type goes to Loaded and back to FullAccess before the row is removed, so the
            // last dump has no rows.
            string output = PlayerRun.Run(NewProject + $"click add\nwait 0.3\nset {Table}/0/2 Loaded\nwait 0.3\ndump Flags\n" +
                $"set {Table}/0/2 FullAccess\nselect {Table} 0\nclick remove\nwait 0.3\ndump Flags\nquit\n");

            Assert.Equal(new[] { "New Flag Loaded false false" }, Rows(output.Substring(0, output.LastIndexOf("VisualElement #Flags"))));
            Assert.DoesNotContain("is not one of the choices", output);
            Assert.Empty(Rows(output));
        }

        [Fact]
        public void EnableByTheToggleThenADoubleClickShowsTheNewState()
        {
            // Turns on row 0's enable toggle and dumps, then double-clicks the row and dumps
            // again; the later dump reads enabled false.
            string output = PlayerRun.Run(NewProject + $"click add\nwait 0.3\nset {Table}/0/0 true\nwait 0.3\ndump Flags\ndblclick {Table} 0\nwait 0.3\ndump Flags\nquit\n");

            Assert.Equal(new[] { "New Flag FullAccess true false" }, Rows(output.Substring(0, output.LastIndexOf("VisualElement #Flags"))));
            Assert.Equal(new[] { "New Flag FullAccess false false" }, Rows(output));
        }

        [Fact]
        public void ShowFlaggedSegmentsMarksTheSegmentsCarryingTheFlag()
        {
            // Row 0 is the imported Wet flag; its show toggle is set true and then false, with a
            // scene listing after each.
            string output = PlayerRun.Run(OpenNetwork + ImportSegments(WetRampAndHaul) +
                $"click FlagsToggle\nset {Table}/0/3 true\nwait 0.3\nscene\nset {Table}/0/3 false\nwait 0.3\nscene\nquit\n");

            string[] scenes = Scenes(output);
            Assert.Matches(@"Segment Ramp1 [^\n]* active Flagged Segment", scenes[0]);
            Assert.DoesNotMatch(@"Segment Haul1 [^\n]*Flagged", scenes[0]);
            Assert.DoesNotContain("Flagged Segment", scenes[1]);
        }
    }
}
