/*
 * Tests the update check against packages placed in the server's update folder. A newer package is
 * downloaded and installed by the host, and an older one gives the latest-version alert.
 */
using System;
using System.IO;
using Xunit;

namespace TripUpload.Tests
{
    public class UpdateTests
    {
        public UpdateTests() => TestApp.Reset();

        [Fact]
        public void NewerPackageIsDownloadedAndInstalled()
        {
            byte[] abytPackage = new byte[10000];
            // A fixed seed gives the same package bytes on every run.
            new Random(16).NextBytes(abytPackage);
            Directory.CreateDirectory(TestApp.UpdateFolder);
            // The server reads the version from the part after "TripUpload.Host_". Taken together,
            // the two tests expect the host to report a version from 16 up to, but not including,
            // 17.
            string strPackage = Path.Combine(TestApp.UpdateFolder, "TripUpload.Host_17.apk");
            File.WriteAllBytes(strPackage, abytPackage);
            try
            {
                string strOutput = TestApp.Run("tap Check for Updates\nyes\npage\ntap Return to App\npage\n");

                Assert.Contains("ALERT Update: There is an update available! Do you wish to install? [Yes/No]", strOutput);
                string strUpdatePage = strOutput.Split("== Software Update")[1];
                Assert.Contains("button: Return to App" + Environment.NewLine, strUpdatePage);
                Assert.Contains("== Trip Upload", strUpdatePage);
                // The downloaded package is installed under the host's own data folder with the
                // version dropped from its name.
                Assert.Equal(abytPackage, File.ReadAllBytes(Path.Combine(Host.Host.DataFolder, "updates", "TripUpload.Host.apk")));
            }
            finally
            {
                // Removed so that later update tests see no newer package.
                File.Delete(strPackage);
            }
        }

        [Fact]
        public void NoNewerPackageGivesLatestVersionAlert()
        {
            Directory.CreateDirectory(TestApp.UpdateFolder);
            File.WriteAllBytes(Path.Combine(TestApp.UpdateFolder, "TripUpload.Host_16.apk"), new byte[] { 1 });

            string strOutput = TestApp.Run("tap Check for Updates\nok\n");

            Assert.Contains("ALERT Update: You are already using the latest version. [Ok]", strOutput);
        }
    }
}
