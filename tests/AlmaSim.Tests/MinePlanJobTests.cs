/*
 * Player tests of the Mine Plan tab, taken through its stages in order. Load maps a four-row plan,
 * then Validate locations, Validate paths and Run simulations each enable the next button. Each
 * test therefore replays the stages it needs from the start. Rows reads the last dump of
 * MinePlanTemplate and Buttons the text from there on, so both see the end state.
 */
using System.Linq;
using Xunit;
using static AlmaSim.Tests.JobSteps;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The mine plan jobs of the Mine Plan tab through the player, behind the licence wizard: a
    /// network with a flag made with the step wizards, a truck from the editor, and a plan mapped
    /// with the column mapper.
    /// </summary>
    public class MinePlanJobTests
    {
        // valid; closed by the flag; an unknown location; valid (integer tonnes go to the Dry Tonnes field)
        static string Load => PitsAndCrusherWithTruck + LoadMinePlan(NewFile("plan.csv", "Source,Destination,Start,End,Tonnes,FLAG_Wet\nPitA,Crusher1,2024-01-01,2024-01-31,1000,false\n" +
            "PitB,Crusher1,2024-01-01,2024-01-31,500,true\nNowhere,Crusher1,2024-02-01,2024-02-29,200,false\nPitB,Crusher1,2024-02-01,2024-02-29,300,false\n"));

        /// <summary>
        /// Each stage is a button click followed by a one-second wait for its result.
        /// </summary>
        const string Locations = "click validateLocationsButton\nwait 1\n", Paths = "click validatePathsButton\nwait 1\n", Times = "click RunSimulationsButton\nwait 1\n";

        /// <summary>The rows of the last "dump MinePlanTemplate", as their cells without the date.</summary>
        static string[][] Rows(string output) => JobSteps.Rows(output, "#MinePlanTemplate").Select(r => r.Where((c, i) => i != 1).ToArray()).ToArray();

        /// <summary>
        /// Carriage returns are stripped before these checks, so a button label followed straight
        /// by a newline is enabled, while a disabled one carries " [disabled]".
        /// </summary>
        static string Buttons(string output) => output.Substring(output.LastIndexOf("#MinePlanTemplate"));

        [Fact]
        public void LoadListsOneRowPerMovementWithAFlagColumnAndEnablesValidateLocations()
        {
            string output = PlayerRun.Run(Load + "dump MinePlanTemplate\nquit\n");

            Assert.Contains("columns: ID | Date | Tonnes | Source | Destination | Wet | Path Valid | Loaded (mins) | Empty (mins) rows: 4", output);
            // With Date dropped, the cells are ID, Tonnes, Source, Destination, Wet, Path Valid,
            // Loaded and Empty; the last three read "..." until their stage fills them.
            Assert.Equal(new[] { "1", "1000", "PitA", "Crusher1", "False", "...", "...", "..." }, Rows(output)[0]);
            Assert.Equal(new[] { "2", "500", "PitB", "Crusher1", "True", "...", "...", "..." }, Rows(output)[1]);
            // Row 1's Date cell is a range, with a 2024 date on each side of "->".
            Assert.Matches(@"Label ""1""\s+Label ""[^""]*2024[^""]*->[^""]*2024[^""]*""", output);
            Assert.Contains("#validateLocationsButton \"Validate locations\"\n", Buttons(output).Replace("\r", ""));
            Assert.Contains("#validatePathsButton \"Validate paths\" [disabled]", Buttons(output));
        }

        [Fact]
        public void TheColumnMapperSamplesEveryRowAndShowsAShortRowsMissingFieldsBlank()
        {
            // The plan's second data row stops after Destination, and the mapper still samples all
            // four rows.
            string output = PlayerRun.Run("wait 1\nclick Mine Plan\nclick loadMinePlanButton\n" + NewFile("plan.csv", "Source,Destination,Start,End,Tonnes\nPitA,Crusher1,2024-01-01,2024-01-31,1000\n" +
                "PitB,Crusher1\nPitA,Crusher1,2024-02-01,2024-02-29,1000\nPitB,Crusher1,2024-03-01,2024-03-31,500\n") + "\nwait 1\ndump listViewSample\nquit\n");

            Assert.Contains("columns: Source | Destination | Start | End | Tonnes rows: 4", output);
            // The short row shows Start, End and Tonnes as empty labels rather than failing on a
            // missing index.
            Assert.Matches("Label \"PitB\"\\s+Label \"Crusher1\"\\s+Label\\s+Label\\s+Label\\s+\\[2\\]", output);
            Assert.DoesNotContain("IndexOutOfRangeException", output);
        }

        [Fact]
        public void ValidateLocationsMarksTheUnknownLocationInvalidAndEnablesValidatePaths()
        {
            string output = PlayerRun.Run(Load + Locations + "set hideValidToggle true\nwait 0.5\ndump MinePlanTemplate\nquit\n");

            // r[2] is Source, so only the row from Nowhere is left once valid rows are hidden.
            Assert.Equal(new[] { "Nowhere" }, Rows(output).Select(r => r[2]));
            Assert.Contains("#validatePathsButton \"Validate paths\"\n", Buttons(output).Replace("\r", ""));
            Assert.Contains("#RunSimulationsButton \"Run simulations\" [disabled]", Buttons(output));
        }

        [Fact]
        public void ValidatePathsHonoursTheRowsFlagsAndEnablesRunSimulations()
        {
            string output = PlayerRun.Run(Load + Locations + Paths + "dump MinePlanTemplate\nquit\n");

            // r[5] is Path Valid. Row 2 is closed by its Wet flag, so its path is not found. Row
            // 3, from the unknown location, is not tried and keeps "...".
            Assert.Equal(new[] { "True", "not found", "...", "True" }, Rows(output).Select(r => r[5]));
            Assert.Contains("#RunSimulationsButton \"Run simulations\"\n", Buttons(output).Replace("\r", ""));
        }

        [Fact]
        public void RunSimulationsGivesLoadedAndEmptyMinutesForTheRowsWithAPath()
        {
            string output = PlayerRun.Run(Load + Locations + Paths + Times + "dump MinePlanTemplate\nquit\n");

            string[][] rows = Rows(output);
            // the loaded trip climbs 50 m, the empty one comes down; PitB's route is flat both ways, and
            // loaded the truck is heavier and slower round the corner
            Assert.True(double.Parse(rows[0][6]) > double.Parse(rows[0][7]) && double.Parse(rows[0][7]) > 0);
            // r[6] and r[7] are the loaded and empty minutes.
            Assert.True(double.Parse(rows[3][6]) > double.Parse(rows[3][7]));
            // The rows without a valid path keep "..." for both times.
            Assert.Equal(new[] { "...", "..." }, rows[1].Skip(6));
            Assert.Equal(new[] { "...", "..." }, rows[2].Skip(6));
        }

        [Fact]
        public void HideValidListsTheInvalidRowsAndTheNextStagesStillComputeTheRest()
        {
            // hideValidToggle is set before the stages run. The table then lists only rows 2 and
            // 3, yet the clipboard export still holds rows 1 and 4 with times at four decimals.
            string output = PlayerRun.Run(Load + "set hideValidToggle true\n" + Locations + Paths + Times + "dump MinePlanTemplate\nclick ExportButton\nclipboard\nquit\n");

            Assert.Equal(new[] { "2", "3" }, Rows(output).Select(r => r[0]));
            Assert.Matches(@"\n1\t[^\n]*\tTrue\t\d+\.\d{4}\t\d+\.\d{4}\r?\n", output);
            Assert.Matches(@"\n4\t[^\n]*\tTrue\t\d+\.\d{4}\t\d+\.\d{4}\r?\n", output);
        }

        [Fact]
        public void ExportCopiesTheTableAsTabSeparatedText()
        {
            // Exported before Run simulations, so every row's time columns hold "...".
            string output = PlayerRun.Run(Load + Locations + Paths + "click ExportButton\nclipboard\nquit\n").Replace("\r", "");

            Assert.Contains("ID\tDate\tTonnes\tSource\tDestination\tWet\tValidPath\tLoadedTime\tEmptyTime\n", output);
            Assert.Matches("\n2\t[^\t]+->[^\t]+\t500\tPitB\tCrusher1\tTrue\tnot found\t...\t...\n3\t[^\t]+\t200\tNowhere\tCrusher1\tFalse\t...\t...\t...\n", output);
        }

        [Fact]
        public void DoubleClickingARowDrawsItsRouteAndChartsIt()
        {
            // After only Validate locations, the double click draws the row's route in the scene,
            // and the Analytics tab charts it.
            string output = PlayerRun.Run(Load + Locations + "dblclick PitA 0\nwait 1\nscene\nclick unity-tab__header/Analytics\nchart\nquit\n");

            Assert.Matches(@"Segment Ramp1 [^\n]*\[Segment\][^\n]* Path ", output);
            Assert.Matches(@"Segment Haul1 [^\n]*\[Segment\][^\n]* Path ", output);
            // Wet1 is drawn with its segment material, not as part of the path.
            Assert.Matches(@"Segment Wet1 [^\n]*\[Segment\][^\n]* segmentMaterial ", output);
            // Hauler starts at 0,0, passes 1001.2 and ends at 2001.2 with 0. Elevation rises from
            // 100 to 150 over the first 1001.2, the 50 m climb, then stays flat to 2001.2.
            Assert.Matches(@"\nHauler: 0,0 9.9,10.35 (\S+ ){99}1001.2,\S+ (\S+ ){99}2001.2,0 ", output);
            Assert.Contains("\nElevation: 0,100 1001.2,150 2001.2,150", output);
        }
    }
}
