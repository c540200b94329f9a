using System.IO;
using Xunit;

namespace AlmaSim.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMainWindowAndEndsAtTheLicenceWizard()
        {
            string home = PlayerRun.NewFolder();
            string output = PlayerRun.Run("wait 2\nclick Console\ndump\nquit\n", home);

            Assert.Contains("MainMiddle", output);
            Assert.Contains("StatusPanel", output);
            Assert.Contains("Welcome!", output);
            foreach (string row in new[] { "Information message", "Warning message", "Error message", "Successfully loaded console" })
                Assert.Contains(row, output);
            // no licence file: the Import Licence wizard is open over the main window with the core's message
            Assert.Contains("LicenseMessageLabel", output);
            Assert.Contains("No licence file", output);
            Assert.False(File.Exists(Path.Combine(home, "AlmaSim", "license.lic")));
            // quit ends the program through OnDisable and OnDestroy
            Assert.Contains("UpperPanelController cleaned up successfully", output);
        }
    }
}
