/*
 * Tests the Upload button and the upload offered at start. An online upload posts the rows to the
 * server and stamps the journal; an offline upload exports an Excel sheet instead. Errors from the
 * server, denied storage permission, and finished trips with or without an upload are also
 * covered.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Plugin.Permissions;
using TripUpload.Databases.Models;
using TripUpload.Helpers;
using Xunit;

namespace TripUpload.Tests
{
    public class UploadTests
    {
        public UploadTests() => TestApp.Reset();

        /// <summary>
        /// Read from the database on each use, so it shows the stamp after the run.
        /// </summary>
        static DateTime Uploaded => App.Database.GetTripJournal(TestApp.JournalID).Result.TripJournalUploaded;

        [Fact]
        public void UploadSendsRowsToServerAndMarksJournal()
        {
            TestApp.Seed(DateTime.Today, true);

            // Row 2 is Squid because rows are sorted by product. Save comes before Upload, which
            // stays disabled until then.
            string strOutput = TestApp.Run("edit 2 DAY1 75\ntap Save\ntap Upload\nyes\nok\n");

            Assert.Contains("ALERT Alert: Do you wish to upload? [Yes/No]", strOutput);
            Assert.Contains("ALERT Alert: Uploaded Successfully! [Ok]", strOutput);
            string strStored = File.ReadAllText(TestApp.Server.CatchFile);
            var objSquid = App.Database.GetTripCatchs(TestApp.JournalID).Result.Single(c => c.ProductDescription == "Squid");
            // The server stores each posted catch unchanged, so the stored text shows the app's
            // own JSON field order and 75 sent as a decimal.
            Assert.Contains("\"TripCatchID\":\"" + objSquid.TripCatchID + "\",\"TripJournalID\":\"" + TestApp.JournalID
                + "\",\"ProductDescription\":\"Squid\",\"TripCatchDay1\":75.0", strStored);
            Assert.Equal(DateTime.Today, Uploaded.Date);
        }

        [Fact]
        public void ServerErrorTextShowsAsErrorAlert()
        {
            TestApp.Seed(DateTime.Today, false);
            var gJournal = Guid.NewGuid();
            // A second journal, for CD-2, exists only in the local database, so the server rejects
            // the upload with its error text.
            App.Database.InsertTripJournal(new TripJournal { TripJournalID = gJournal, VesselID = 2, TripJournalDeparture = DateTime.Today }).Wait();

            string strOutput = TestApp.Run("pick pckVessel CD-2\ntap Save\ntap Upload\nyes\nok\n");

            Assert.Contains("ALERT Error: Trip journal " + gJournal + " is not known. [Ok]", strOutput);
            // A rejected upload leaves the journal unstamped.
            Assert.Equal(DateTime.MinValue, App.Database.GetTripJournal(gJournal).Result.TripJournalUploaded);
        }

        [Fact]
        public void OfflineUploadExportsExcelAndMarksJournal()
        {
            TestApp.Seed(DateTime.Today, true);
            TestApp.Online(false);

            // The first "yes" confirms the upload and the second accepts the offer to export.
            string strOutput = TestApp.Run("edit 1 DAY1 120\nedit 1 BAGS 3\ntap Save\ntap Upload\nyes\nyes\n");

            Assert.Contains("ALERT Alert: Internet connection could not be found, Do you wish to export an Excel Spreadsheet? [Yes/No]", strOutput);
            // The host prints the path of each file it saves after this prefix.
            string strFile = strOutput.Split("Saved application/msexcel: ")[1].Trim();
            Assert.StartsWith(Path.Combine(Host.Host.DataFolder, "exports", "AB-1_"), strFile);
            using (var xlWorkbook = new XLWorkbook(strFile))
            {
                var xlSheet = xlWorkbook.Worksheet(1);
                Assert.Equal("VESSEL:AB-1", xlSheet.Cell("A1").GetString());
                Assert.Equal("FISH TRAWL UNLOAD LOG", xlSheet.Cell("D1").GetString());
                Assert.Equal("DAY 1", xlSheet.Cell("C2").GetString());
                // Row 5 is the first data row, Bugs, with 120 in columns B and C and 3 bags in
                // column K.
                Assert.Equal(new[] { "Bugs", "120", "120", "3" }, new[] { "A5", "B5", "C5", "K5" }.Select(a => xlSheet.Cell(a).GetString()));
                Assert.Equal("Squid", xlSheet.Cell("A6").GetString());
            }
            Assert.Equal(DateTime.Today, Uploaded.Date);
        }

        [Fact]
        public void DeniedStoragePermissionGivesAlertAndNoExport()
        {
            TestApp.Seed(DateTime.Today, true);
            TestApp.Online(false);
            CrossPermissions.Current.DenyRequests = true;

            // The extra "ok" dismisses the permission alert. No file is saved, and the journal
            // stays unstamped.
            string strOutput = TestApp.Run("tap Save\ntap Upload\nyes\nyes\nok\n");

            Assert.Contains("ALERT Alert: Storage Permissions are needed to export an Excel Spreadsheet, Please enable storage permissions. [Ok]", strOutput);
            Assert.DoesNotContain("Saved", strOutput);
            Assert.Equal(DateTime.MinValue, Uploaded);
        }

        [Fact]
        public void FinishedTripNotUploadedOffersUploadAtStart()
        {
            // A journal that departed ten days ago and was never uploaded triggers the prompt at
            // start. Answering "no" keeps the vessel and its grid.
            TestApp.Seed(DateTime.Today.AddDays(-10), true);

            string strOutput = TestApp.Run("no\npage\n");

            Assert.Contains("ALERT Alert: The final upload has not been completed on a previous trip, Do you wish to upload? [Yes/No]", strOutput);
            Assert.Contains("label: AB-1", strOutput);
            Assert.Contains("  1: Bugs |", strOutput);
        }

        [Fact]
        public void FinishedTripUploadedResetsVessel()
        {
            // The same finished trip, stamped today, resets the vessel at start without any alert.
            TestApp.Seed(DateTime.Today.AddDays(-10), true, DateTime.Today);

            string strOutput = TestApp.Run("page\n");

            Assert.DoesNotContain("ALERT", strOutput);
            Assert.Contains("picker pckVessel: AB-1, CD-2 (selected: none)", strOutput);
            Assert.Equal(-1, AppSettings.VesselID);
        }
    }
}
