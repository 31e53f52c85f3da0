using System;
using System.Linq;
using TripUpload.Helpers;
using TripUpload.Models;
using Xunit;

namespace TripUpload.Tests
{
    public class DownloadTests
    {
        public DownloadTests() => TestApp.Reset();

        [Fact]
        public void DownloadFillsDatabaseAndMainPageAfterClose()
        {
            // One catch is created eight days ago and one a day ago; after the download only the
            // newer one remains.
            var objOld = new TripCatch { TripCatchID = Guid.NewGuid(), ProductDescription = "Old", TripCatchCreated = DateTime.Now.AddDays(-8) };
            var objCurrent = new TripCatch { TripCatchID = Guid.NewGuid(), ProductDescription = "Current", TripCatchCreated = DateTime.Now.AddDays(-1) };
            App.Database.InsertTripCatch(objOld).Wait();
            App.Database.InsertTripCatch(objCurrent).Wait();

            string strOutput = TestApp.Run("page\ntap Download Data\npage\ntap Close\npage\n");

            // The main page is printed before the download, and its picker is empty because Reset
            // left no vehicles.
            Assert.Contains("picker pckVessel:  (selected: none)", strOutput);
            string strDownload = strOutput.Split("== Download Data")[1];
            Assert.Contains("label: Download Data Completed!", strDownload);
            Assert.Contains("progress: 100%", strDownload);
            Assert.Contains("label: ->Trip Journals Done ->Vessels Done ->Products Done", strDownload);
            // Returning with Close reloads the main page, so the downloaded vehicles now fill the
            // picker.
            Assert.Contains("picker pckVessel: AB-1, CD-2 (selected: none)", strDownload.Split("== Trip Upload")[1]);
            Assert.Equal(3, App.Database.GetProducts().Result.Count);
            // The journal the server holds for vehicle 1 is stored under that vehicle.
            Assert.Equal(TestApp.JournalID, App.Database.GetTripJournalID(1).Result);
            Assert.Equal(new[] { "Current" }, App.Database.GetTripCatchs().Result.Select(c => c.ProductDescription));
        }

        [Fact]
        public void WrongApiKeyGivesFailedLinesAndEnablesClose()
        {
            AppSettings.WebServiceApiKey = "wrong";

            string strOutput = TestApp.Run("tap Download Data\npage\n");

            // Each download step reports its own failure line with the HTTP error, and the later
            // steps still run.
            Assert.Contains("label: ->Trip Journals Failed: The remote server returned an error: (401) Unauthorized. ->Vessels Failed", strOutput);
            Assert.Contains("button: Close" + Environment.NewLine, strOutput);
        }

        [Fact]
        public void NoConnectionGivesDownloadError()
        {
            // Points the connection check at an address where it fails, so the download stops
            // before any step runs.
            TestApp.Online(false);

            string strOutput = TestApp.Run("tap Download Data\npage\n");

            Assert.Contains("label: Download Data Error!", strOutput);
            Assert.Contains("label: Unable to connect to Web Host. Please check the wifi connection or application settings.", strOutput);
            Assert.Contains("button: Close" + Environment.NewLine, strOutput);
        }
    }
}
