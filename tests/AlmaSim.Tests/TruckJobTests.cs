using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static AlmaSim.Tests.JobSteps;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The truck jobs of the Equipment tab, through the player, behind the licence wizard.
    /// </summary>
    public class TruckJobTests
    {
        private const string Start = "wait 1\nclick Equipment\n";

        /// <summary>The output of the last "dump TruckSection": the truck table's rows, as their cells.</summary>
        private static string[][] TruckRows(string output) => Rows(output, "VisualElement #TruckSection");

        [Fact]
        public void AddTruckRejectsAnInvalidTruckThenAddsItToTheTableAndTheSimulation()
        {
            string output = PlayerRun.Run(Start +
                "click AddTruckButton\nset FrontEmptyField -5\nclick OkButton\nwait 0.3\ndump TruckSection\ndump TruckNameField\n" +
                "set FrontEmptyField 55\nset TruckNameField Hauler\nclick OkButton\nwait 0.3\n" +
                "click Simulation\ndump TruckDropdown\nclick Equipment\ndump TruckSection\nquit\n");

            // the negative weight kept the editor open and added nothing
            Assert.Contains("rows: 0", output);
            Assert.Contains("TruckNameField 'Truck name' = Default Truck", output);
            // name, payload (t), then km/h: top forward, forward at 10 %, top reverse, reverse at 10 %, at 45/90/135 degrees
            Assert.Equal(new[] { "Hauler", "220.0", "55.0", "19.6", "55.0", "32.0", "40.0", "20.0", "15.0" }, TruckRows(output).Single());
            Assert.Contains("DropdownField #TruckDropdown 'Truck' [Hauler]", output);
        }

        [Fact]
        public void EditTruckReplacesItInPlace()
        {
            string output = PlayerRun.Run(Start + AddTruck("T1") + AddTruck("T2") +
                "dblclick T1 0\nset TruckNameField T1b\nset RearLoadedField 235\nclick OkButton\nwait 0.3\ndump TruckSection\nquit\n");

            string[][] rows = TruckRows(output);
            Assert.Equal(new[] { "T1b", "T2" }, rows.Select(r => r[0]));
            Assert.Equal("200.0", rows[0][1]);
        }

        [Fact]
        public void DuplicateTruckInsertsTheCloneAtTheSelectedRow()
        {
            string output = PlayerRun.Run(Start + "click AddTruckButton\nset TruckNameField T1\nset RearLoadedField 235\nclick OkButton\nwait 0.3\n" + AddTruck("T2") +
                "select T1 0\nclick DuplicateTruckButton\nwait 0.3\ndump TruckSection\nquit\n");

            string[][] rows = TruckRows(output);
            Assert.Equal(new[] { "T1", "T1", "T2" }, rows.Select(r => r[0]));
            // the clone has its truck's weights and tables, not the editor's defaults
            Assert.Equal("200.0", rows[0][1]);
            Assert.Equal(rows[0], rows[1]);
        }

        [Fact]
        public void RemoveTruckAsksByNameAndRemovesOnlyOnOk()
        {
            string output = PlayerRun.Run(Start + AddTruck("T1") + AddTruck("T2") +
                "select T1 0\nclick RemoveTruckButton\ndump MessageLabel\nclick CancelButton\nwait 0.3\ndump TruckSection\n" +
                "select T1 0\nclick RemoveTruckButton\nclick OkButton\nwait 0.3\ndump StatusStageLabel\ndump TruckSection\nquit\n");

            Assert.Contains("Are you sure you want to delete the T1 truck ?", output);
            string afterCancel = output.Substring(0, output.LastIndexOf("VisualElement #TruckSection"));
            Assert.Equal(new[] { "T1", "T2" }, TruckRows(afterCancel).Select(r => r[0]));
            Assert.Equal(new[] { "T2" }, TruckRows(output).Select(r => r[0]));
            Assert.Contains("StatusStageLabel \"Remove Truck\"", output);
        }

        [Fact]
        public void EditorTableCopiesItsRowsAndPastesThemIntoAnother()
        {
            string output = PlayerRun.Run(Start +
                "click AddTruckButton\nclick Speed by grade\nclick EmptyTable/add\nclick EmptyTable/sort\nclick EmptyTable/copy\nclipboard\n" +
                "click LoadedTable/paste\nwait 0.2\ndump LoadedTable\nquit\n");

            Assert.Contains("-10\t40\n0\t60\n0\t0\n10\t25\n", output.Replace("\r", ""));
            string loaded = output.Substring(output.LastIndexOf("VisualElement #LoadedTable"));
            Assert.Equal(new[] { "-10.0", "40.0", "0.0", "60.0", "0.0", "0.0", "10.0", "25.0" },
                Regex.Matches(loaded, @"DoubleField #\w+ = (\S+)").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ProfileRowButtonsActOnTheirOwnProfileAfterARemove()
        {
            // both profiles named and folded, so the tab's own add and remove are the ones shown
            string output = PlayerRun.Run(Start +
                "click AddTruckButton\nclick unity-tab__header/Rimpull\nset RimpullTab/profileName First\nset First[Diesel] false\n" +
                "click RimpullTab/add\nwait 0.2\nset RimpullTab/profileName Second\nset First[Diesel] false\nset Second[Diesel] false\n" +
                "select First[Diesel] 0\nclick RimpullTab/remove\nwait 0.2\n" +
                "click RimpullTab/Rimpull/add\nclick RimpullTab/Fuel/add\nwait 0.2\ndump RimpullTab\n" +
                "click unity-tab__header/Retard\nset RetardTab/profileName Brake\nset Brake[Diesel] false\nclick RetardTab/add\nwait 0.2\ndump RetardTab\nquit\n");

            string tab = output.Substring(output.LastIndexOf("Tab #RimpullTab"));
            Assert.Matches(@"ListView rows: 1 [^\n]*\n[^#]*#Foldout[^\n]*\n\s*TextField #profileName 'Profile name' = Second", tab);
            // the shown profile got the speed-force point and the fuel row
            Assert.Matches(@"#Rimpull\s[\s\S]*ListView rows: 7[\s\S]*#Fuel\s[\s\S]*ListView rows: 3", tab);
            // the Retard tab's Add makes a retard profile: the default's five retard points, as the first has
            Assert.Equal(2, Regex.Matches(output.Substring(output.LastIndexOf("Tab #RetardTab")), "ListView rows: 5 ").Count);
        }
    }
}
