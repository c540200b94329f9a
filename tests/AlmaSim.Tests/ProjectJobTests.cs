/*
 * Drives the File menu's project jobs in the player and checks both the printed output and the
 * files on disk. Fixture builds a project through the core (one segment, a crusher, a flag and the
 * stock 980 truck), saves it with SaveToFile and returns its path; the scripts then open it with
 * Open. Start and File are script fragments put in front of each job. Each test writes into its
 * own folder, so the file counts and comparisons see only that test's files.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.IO;
using ALMACore.UiHelper;
using Xunit;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The project file jobs (File menu: new, open, save, save as; an .almasim on the command line),
    /// through the player, behind the licence wizard.
    /// </summary>
    public class ProjectJobTests
    {
        /// <summary>
        /// Waits for the player to start, collapses the left panel and opens Home, where the File
        /// button sits.
        /// </summary>
        private const string Start = "wait 1\nclick CollapseMainLeftButton\nclick HomeToggle\n";
        private const string File = "click HomeFileButton\nwait 0.3\n";
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = PlayerRun.NewFolder();

        /// <summary>A saved project: one segment, a crusher, a flag and the stock truck.</summary>
        private string Fixture()
        {
            var helper = new UiHelper();
            // The blocking Wait and Result calls run the async core steps in order before the
            // project is saved.
            helper.UIHelper_Net_LoadDefaultHaulageNetwork_Async(null, null).Wait();
            var (a, b) = (new AlmaPoint(0, 0, 0), new AlmaPoint(100, 0, 5));
            helper.UIHelper_JoinAlmaSegment(a, b, "Ramp", "test", "pit", null);
            helper.UIHelper_PromoteAlmaPoint(b, "Crusher 1", LocationType.Crusher, null);
            helper.UIHelper_AddGlobalAlmaFlag(new HaulSegmentRestrictionFlag { FlagName = "Ore", FlagType = HaulSegmentGeneralAccessFlagType.FullAccess }, null);
            helper.UIHelper_Equipment_AddTruck(helper.UIHelper_Equipment_Get980Truck(null, null).Result.Truck, 0, null);
            string path = Path.Combine(dir, "fixture.almasim");
            // The test stops here if the fixture cannot be saved, before any player run starts.
            Assert.True(helper.UIHelper_GetCurrentProject(true).Result.Project.SaveToFile(path));
            return path;
        }

        /// <summary>
        /// Opens the File view, types the path into the open dialog and waits a second for the load
        /// to finish.
        /// </summary>
        private static string Open(string path) => File + $"click btnOpenProject\n{path}\nwait 1\n";

        /// <summary>
        /// Escape makes the text match literally, so dots and brackets in it are not read as a
        /// pattern.
        /// </summary>
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void OpenShowsTheProjectAndAnUnreadableFileKeepsIt()
        {
            string fixture = Fixture();
            string broken = Path.Combine(dir, "broken.almasim");
            // Text that the loader cannot read as a project.
            System.IO.File.WriteAllText(broken, "{ not a project");
            // The broken file is opened right after the good one; FileView is dumped before
            // closing to show the view is still open.
            string output = PlayerRun.Run(Start + Open(fixture) + Open(broken) + "dump FileView\nclick btnClose\n" +
                "scene\nclick SegmentVisibilityToggle\ndump SegmentVisibility\nclick FlagsToggle\ndump Flags\nclick Equipment\ndump TruckSection\nclick Console\ndump ConsolePanel\nquit\n");

            Assert.Contains("Network/Segment Ramp (0 0 0)-(100 0 5)", output);
            Assert.Contains("Network/Location Crusher 1", output);
            Assert.Contains("Label #almaLabel \"Standard\"", output);
            Assert.Contains("TextField = Ore", output);
            Assert.Contains("Label \"980\"", output);
            // the unreadable file is an error, leaves the wizard open and the opened project in place
            Assert.Contains("Error opening project", output);
            Assert.Contains("Button #btnOpenProject", output);
            // Exactly one success message: the failed open logs none and does not reload the
            // fixture.
            Assert.Equal(1, Count(output, "Project loaded successfully"));
        }

        [Fact]
        public void SaveAsWritesTheWholeProjectAndACancelSavesNothing()
        {
            string fixture = Fixture();
            string saved = Path.Combine(dir, "saved.almasim");
            // The first Save As gets an empty path, which cancels it; the second saves to
            // saved.almasim.
            string output = PlayerRun.Run(Start + Open(fixture) + File + "click btnSaveAsProject\n\nwait 0.3\ndump FileView\n" +
                $"click btnSaveAsProject\n{saved}\nwait 0.3\ndump FileView\nclick Console\ndump ConsolePanel\nquit\n", dir);

            Assert.Contains("Button #btnSaveAsProject", output);
            // After a real save the File view is gone, whereas after the cancel it still showed
            // its buttons.
            Assert.Contains("! no element FileView", output);
            Assert.Contains("Project saved successfully", output);
            // Equal text shows the whole project was written, with nothing lost or added.
            Assert.Equal(System.IO.File.ReadAllText(fixture), System.IO.File.ReadAllText(saved));
            // Only these two files exist, so the cancelled Save As wrote nothing.
            Assert.Equal(new[] { fixture, saved }, Directory.GetFiles(dir, "*.almasim").OrderBy(f => f));
        }

        [Fact]
        public void SaveWritesToTheProjectsPathOrAsksForOne()
        {
            string fixture = Fixture();
            string fresh = Path.Combine(dir, "new.almasim");
            // Save after adding T2 writes back to the opened file without a dialog. After New
            // there is no path, so Save opens the panel and the typed path receives the empty
            // project.
            string output = PlayerRun.Run(Start + Open(fixture) +
                "click Equipment\n" + JobSteps.AddTruck("T2") + File + "click btnSaveProject\nwait 0.3\n" +
                File + "click btnNewProject\nwait 0.5\n" + File + $"click btnSaveProject\n{fresh}\nwait 0.3\nclick Console\ndump ConsolePanel\nquit\n");

            // The fixture now holds the stock truck plus T2.
            Assert.Equal(2, ALMAProject.LoadFromFile(fixture).Data.Trucks.Count);
            Assert.Contains("[SaveFilePanel]", output);
            Assert.Empty(ALMAProject.LoadFromFile(fresh).Data.Trucks);
            Assert.Equal(2, Count(output, "Project saved successfully"));
        }

        [Fact]
        public void NewEmptiesTheNetworkAndTheLists()
        {
            string output = PlayerRun.Run(Start + Open(Fixture()) + File + "click btnNewProject\nwait 0.5\n" +
                "scene\nclick FlagsToggle\ndump Flags\nclick Equipment\ndump TruckSection\nclick Console\ndump ConsolePanel\nquit\n");

            Assert.Contains("New Project loaded successfully", output);
            Assert.DoesNotContain("Network/", output);
            // Both lists dumped after New, flags and trucks, report no rows.
            Assert.Equal(2, Count(output, "rows: 0"));
        }

        [Fact]
        public void ProjectOnTheCommandLineWaitsForTheLicence()
        {
            // The fixture path is passed quoted, as the command-line argument.
            string output = PlayerRun.Run("wait 2\nscene\ndump LicenseMessageLabel\nclick Console\ndump ConsolePanel\nquit\n", dir, $"\"{Fixture()}\"");

            Assert.Contains("LicenseMessageLabel", output);
            Assert.DoesNotContain("Network/", output);
            // Until the licence is done no project loads, so the scene has no network.
            Assert.DoesNotContain("Project loaded", output);
        }
    }
}
