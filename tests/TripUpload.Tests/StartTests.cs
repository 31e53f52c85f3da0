/*
 * Tests start-up behaviour: the main page shows the vessels from the database or the vessel chosen
 * earlier, Exit closes the app only once confirmed, and the API test accepts only the right key.
 */
using System;
using System.Threading.Tasks;
using TripUpload.Helpers;
using TripUpload.RestApi;
using Xunit;

namespace TripUpload.Tests
{
    public class StartTests
    {
        public StartTests() => TestApp.Reset();

        [Fact]
        public void StartShowsMainPageWithVesselsFromDatabase()
        {
            TestApp.Seed(DateTime.Today, false);

            string strOutput = TestApp.Run("page\n");

            Assert.Contains("== Trip Upload | Trip Upload v", strOutput);
            Assert.Contains("picker pckVessel: AB-1, CD-2 (selected: none)", strOutput);
        }

        [Fact]
        public void VesselSelectedInEarlierRunComesBackWithItsTrip()
        {
            // A selected vessel and journal stand in for a choice made in an earlier run.
            TestApp.Seed(DateTime.Today, true);

            string strOutput = TestApp.Run("page\n");

            Assert.Contains("label: AB-1", strOutput);
            Assert.DoesNotContain("picker pckVessel", strOutput);
            Assert.Contains("  1: Bugs |", strOutput);
            Assert.Contains("  2: Squid |", strOutput);
        }

        [Fact]
        public void ExitAsksAndClosesTheAppOnlyWhenConfirmed()
        {
            // The first Exit is refused with "no" and the page is printed. The second is
            // confirmed, so the last "page" prints nothing.
            string strOutput = TestApp.Run("tap Exit\nno\npage\ntap Exit\nyes\npage\n", out var objHost);

            Assert.Contains("ALERT Alert: Are you sure you wish to exit the app. [Yes/No]", strOutput);
            // Exactly one main page appears, which shows the app closed before the last "page"
            // command.
            Assert.Single(strOutput.Split("== Trip Upload")[1..]);
            Assert.EndsWith("App closed." + Environment.NewLine, strOutput);
            Assert.True(objHost.IsClosed);
        }

        [Fact]
        public async Task ApiTestAnswersForTheRightKeyOnly()
        {
            Assert.True(await TripCatchApi.Test());

            AppSettings.WebServiceApiKey = "wrong";
            // With the wrong key the server answers 401, and Test throws instead of returning
            // false.
            await Assert.ThrowsAnyAsync<Exception>(() => TripCatchApi.Test());
        }
    }
}
