/*
 * Player tests of the licence wizard, the warning dialog and the heartbeat. Each runs with its own
 * home folder from PlayerRun.NewFolder, so the licence file under home/AlmaSim is either absent or
 * exactly as written here. Labels pulls the shown texts out of the dumps. Every licence check in
 * these runs ends in a refusal with the message that no licence server is available.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AlmaSim.Tests
{
    public class LicenceJobTests
    {
        /// <summary>
        /// Gives the quoted text after each "#name" in output order, so two dumps of one label give
        /// two entries.
        /// </summary>
        private static string[] Labels(string output, string name) =>
            Regex.Matches(output, "#" + name + " \"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void ImportingALicenceFileIsRefusedByTheServerAndExitQuits()
        {
            string home = PlayerRun.NewFolder();
            string licence = Path.Combine(home, "AlmaSim", "license.lic");
            string file = Path.Combine(home, "mine.lic");
            // Two lines, so the test can see that the import keeps only the first.
            File.WriteAllText(file, "KEY-1\nsecond line\n");

            // The empty line after the first click answers the file prompt with nothing, which
            // cancels; the later clicks answer it with a path.
            string output = PlayerRun.Run(
                "wait 2\nclick ImportLicenseButton\n\nwait 1\ndump LicenseMessageLabel\n" +
                $"click ImportLicenseButton\n{file}\nwait 2\ndump LicenseMessageLabel\n" +
                $"click ImportLicenseButton\n{licence}\nwait 1\ndump StatusPanel\n" +
                "click ExitButton\nwait 1\ndump ConsolePanel\n", home);

            // cancelled: nothing written, the wizard still shows the missing file
            string[] shown = Labels(output, "LicenseMessageLabel");
            Assert.Equal(2, shown.Length);
            Assert.StartsWith("<No licence file", shown[0]);
            // imported: only the first line is written, the core checks again, the server refuses, the wizard stays
            Assert.Equal("<Licence refused: no licence server is available to this build>", shown[1]);
            Assert.Equal("KEY-1", File.ReadAllText(licence));
            // the licence file itself is refused and left as it was
            Assert.Contains("Please select another license file", Labels(output, "StatusStageLabel"));
            Assert.Equal("KEY-1", File.ReadAllText(licence));
            // Exit quits: the command after it is never run
            Assert.DoesNotContain("ConsolePanel", output);
        }

        [Fact]
        public void ACoreErrorShowsTheWarningDialogWhoseOkChecksTheLicenceAgain()
        {
            string home = PlayerRun.NewFolder();
            // The "maybe" under FLAG_A makes loading the plan fail in the core and raise the Error
            // dialog.
            string plan = JobSteps.NewFile("plan.csv", "Source,Destination,Start,End,Tonnes,FLAG_A\nA,B,2024-01-01,2024-01-02,5.5,maybe\n");

            string output = PlayerRun.Run(
                "wait 2\n" + JobSteps.LoadMinePlan(plan) + "dump WizardContainer\n" +
                "click OkButton\nwait 1\ndump WizardContainer\nquit\n", home);

            Assert.Equal(new[] { "Error" }, Labels(output, "TitleLabel"));
            Assert.Equal(new[] { "AlmaCore Message: Line 2: 'maybe' in column 'FLAG_A' is not a true or false" }, Labels(output, "MessageLabel"));
            // OK runs the dialog's callback: the licence is checked again, refused, and the licence wizard is back
            string afterOk = output.Substring(output.LastIndexOf("#WizardContainer"));
            Assert.Contains("#LicenseMessageLabel \"<No licence file", afterOk);
            Assert.DoesNotContain("#WarningDialog", afterOk);
        }
    }

    public class LicenceHeartbeatTests
    {
        [Fact]
        public void EveryTwoMinutesAHeartbeatGoesToTheServerWhichRefusesIt()
        {
            string home = PlayerRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(home, "AlmaSim"));
            File.WriteAllText(Path.Combine(home, "AlmaSim", "license.lic"), "KEY-1");

            // Waiting 125 s passes the two-minute mark once; the 180 s timeout leaves room for
            // startup on top of that.
            string output = PlayerRun.Run("wait 125\nclick Console\ndump ConsolePanel\nquit\n", home, timeoutSeconds: 180);

            Assert.Contains("Send Heartbeat: Heartbeat refused: no licence server is available to this build", output);
        }
    }
}
