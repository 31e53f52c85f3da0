/*
 * Tests the Settings page: entries typed there persist across visits and are used by the API, and
 * Reset Vessel returns the main page to vessel selection.
 */
using System;
using System.Threading.Tasks;
using TripUpload.Helpers;
using TripUpload.RestApi;
using Xunit;

namespace TripUpload.Tests
{
    public class SettingsTests
    {
        public SettingsTests() => TestApp.Reset();

        [Fact]
        public async Task CompletedEntriesAreSavedAndUsedByTheApi()
        {
            // The URL and key start blank, so a passing API test below can only come from the
            // values typed on the page.
            AppSettings.WebServiceUrl = "";
            AppSettings.WebServiceApiKey = "";

            // "back" leaves Settings, which saves the entries. Opening Settings again shows what
            // was stored.
            string strOutput = TestApp.Run("tap Settings\ntype txtWebServiceUrl " + TestApp.ServerUrl + "\ntype txtApiKey test-key\nback\npage\n"
                + "tap Settings\npage\n");

            Assert.StartsWith("== Trip Upload", strOutput);
            string strFreshPage = strOutput.Split("== Settings")[1];
            Assert.Contains("entry txtWebServiceUrl: " + TestApp.ServerUrl, strFreshPage);
            Assert.Contains("entry txtApiKey: test-key", strFreshPage);
            Assert.Contains("label: Version:" + Environment.NewLine + "label: " + Xamarin.Essentials.AppInfo.VersionString, strFreshPage);
            Assert.Equal(TestApp.ServerUrl, AppSettings.WebServiceUrl);
            Assert.True(await TripCatchApi.Test());
        }

        [Fact]
        public void ResetVesselBringsMainPageBackToVesselSelection()
        {
            TestApp.Seed(DateTime.Today, true);

            // The first "page" shows the selected vessel's grid. After the reset alert, the picker
            // is back.
            string strOutput = TestApp.Run("page\ntap Settings\ntap Reset Vessel\nok\nback\npage\n");

            Assert.DoesNotContain("picker pckVessel", strOutput.Split("ALERT")[0]);
            Assert.Contains("ALERT Alert: Vessel Selection Reset! [Ok]", strOutput);
            Assert.Contains("picker pckVessel: AB-1, CD-2", strOutput.Split("ALERT")[1]);
            // The reset clears the stored trip journal as well as the vessel.
            Assert.Equal(Guid.Empty, AppSettings.TripJournalID);
        }
    }
}
