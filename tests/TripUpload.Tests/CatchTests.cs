/*
 * Tests the catch grid on the main page and the TripCatch and totals logic behind it. The host is
 * driven with text scripts, and the database, AppSettings and models are then checked directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TripUpload.Models;
using TripUpload.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TripUpload.Tests
{
    public class CatchTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from an empty database
        /// with no vessel selected.
        /// </summary>
        public CatchTests() => TestApp.Reset();

        [Fact]
        public void PickingVesselShowsRowPerProductSortedKeepingEnteredCatch()
        {
            // Seeds both vessels and a journal for AB-1 without selecting it, so the page opens on
            // the vessel picker.
            TestApp.Seed(DateTime.Today, false);
            App.Database.InsertTripCatch(new TripCatch
            {
                TripCatchID = Guid.NewGuid(),
                TripJournalID = TestApp.JournalID,
                ProductDescription = "Squid",
                TripCatchDay2 = 40,
                TripCatchCreated = DateTime.Now
            }).Wait();

            string strOutput = TestApp.Run("pick pckVessel AB-1\npage\n");

            Assert.Contains("label: AB-1", strOutput);
            // Rows come sorted by product, so Bugs comes before Squid even though Squid was seeded
            // first. Bugs gets an empty row for its missing catch.
            Assert.Contains("  1: Bugs |  |  |  |", strOutput);
            // The Squid row keeps the 40 entered on day 2, and its total is that same 40.
            Assert.Contains("  2: Squid | 40 |  | 40 |", strOutput);
            Assert.DoesNotContain("  3:", strOutput);
            // Only two distinct catches exist, so picking the vessel added a row for Bugs without
            // duplicating the Squid catch already stored.
            Assert.Equal(2, App.Database.GetTripCatchs(TestApp.JournalID).Result.Select(c => c.TripCatchID).Distinct().Count());
        }

        [Fact]
        public void VesselWithoutJournalGivesAlert()
        {
            TestApp.Seed(DateTime.Today, false);

            // CD-2 has no trip journal in the seed, so picking it raises the alert, and "ok"
            // dismisses it. The picker stays and no vessel is stored.
            string strOutput = TestApp.Run("pick pckVessel CD-2\nok\npage\n");

            Assert.Contains("ALERT Alert: No Trip Journal found! [Ok]", strOutput);
            Assert.Contains("picker pckVessel: AB-1, CD-2", strOutput);
            Assert.Equal(-1, Helpers.AppSettings.VesselID);
        }

        [Fact]
        public void EditingCellsUpdatesTotalAndSaveStoresRows()
        {
            TestApp.Seed(DateTime.Today, true);

            // Row 1 is Bugs and row 2 is Squid. Day 3 is given -5, Squid's day 2 is given 0, the
            // total column is edited although it is read-only, and day 4 is given text that is not
            // a number.
            string strOutput = TestApp.Run("tap Save\nedit 1 DAY1 120\nedit 1 DAY3 -5\nedit 1 DAY8 30\nedit 2 BAGS 4\nedit 2 DAY2 0\n"
                + "edit 2 TOTALONBOARD 9\nedit 2 DAY4 abc\npage\ntap Save\npage\n");

            // The page is printed only on a "page" command, so index 1 holds the page printed
            // before the second Save and index 2 the page after it.
            string[] astrPages = strOutput.Split("== Trip Upload");
            Assert.Contains("Cell 2 TOTALONBOARD cannot be edited", strOutput);
            // The Bugs total is 150 = 120 + 30. The -5 was dropped to an empty cell, and the 4
            // bags on Squid do not count towards Squid's total.
            Assert.Contains("  1: Bugs | 150 | 120 |  |  |  |  |  |  | 30 | ", astrPages[1]);
            Assert.Contains("  2: Squid | 0 |  |  |  |  |  |  |  |  | 4", astrPages[1]);
            // Upload stays disabled until Save is tapped, even with edits on the grid.
            Assert.Contains("button: Upload (disabled)", astrPages[1]);
            Assert.Contains("button: Upload" + Environment.NewLine, astrPages[2]);
            var objBugs = App.Database.GetTripCatchs(TestApp.JournalID).Result.Single(c => c.ProductDescription == "Bugs");
            Assert.Equal(120, objBugs.TripCatchDay1);
            Assert.Null(objBugs.TripCatchDay3);
            Assert.Equal(150, objBugs.TripCatchDayTotal);
            // Save stamps the modification time on each row it stores.
            Assert.True(DateTime.Now - objBugs.TripCatchModified < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void TripCatchCountsOnlyPositiveDaysAndCancelEditRestores()
        {
            // Only positive days count: 10 + 5 = 15. The zero on day 3 adds nothing, the -3 is
            // cleared to null, and the bags are left out.
            var objCatch = new TripCatch { TripCatchDay1 = 10, TripCatchDay2 = -3, TripCatchDay3 = 0, TripCatchDay8 = 5, TripCatchDayBags = 2 };
            Assert.Equal(15, objCatch.CalcTotal());
            Assert.Null(objCatch.TripCatchDay2);

            // Inside an edit the total follows the change (100 + 5 = 105), and CancelEdit brings
            // back both the day value and the total.
            objCatch.BeginEdit();
            objCatch.TripCatchDay1 = 100;
            Assert.Equal(105, objCatch.TripCatchDayTotal);
            objCatch.CancelEdit();
            Assert.Equal(10, objCatch.TripCatchDay1);
            Assert.Equal(15, objCatch.TripCatchDayTotal);
        }

        [Fact]
        public void CreateTotalsSumsEachDayAndTotalKg()
        {
            var objModel = new MainPageModel
            {
                TripCatchList = new ObservableCollection<TripCatch>
                {
                    new TripCatch { ProductDescription = "Bugs", TripCatchDay1 = 10, TripCatchDay2 = 5, TripCatchDayBags = 1 },
                    new TripCatch { ProductDescription = "Squid", TripCatchDay1 = 2, TripCatchDay8 = -4, TripCatchDayBags = 3 }
                }
            };

            // Expected sums: day 1 is 10 + 2 = 12 and day 2 is 5. Day 8 is 0 because the -4 does
            // not count, bags are 1 + 3 = 4, and the total is 12 + 5 = 17.
            objModel.CreateTotals();

            var objSums = objModel.TotalsList[0];
            Assert.Equal(new decimal?[] { 12, 5, 0, 0, 0, 0, 0, 0, 4 }, new[] { objSums.TripCatchDay1, objSums.TripCatchDay2, objSums.TripCatchDay3,
                objSums.TripCatchDay4, objSums.TripCatchDay5, objSums.TripCatchDay6, objSums.TripCatchDay7, objSums.TripCatchDay8, objSums.TripCatchDayBags });
            Assert.Equal(17, objSums.TripCatchDayTotal);
            Assert.Equal("TOTAL KG", objModel.TotalsList[1].ProductDescription);
            // The second row is labelled TOTAL KG, and its expected total is written from the sums
            // row's total of 17.
            Assert.Equal(17 * 25 + 17, objModel.TotalsList[1].TripCatchDayTotal);

            // A view bound to the sums row shows the total recalculated after an edit.
            var lblTotal = new Label { BindingContext = objSums };
            lblTotal.SetBinding("Text", new Binding("TripCatchDayTotal"));
            // Raising day 3 to 3 must notify TripCatchDayTotal as well, so the bound label shows
            // 12 + 5 + 3 = 20.
            objSums.TripCatchDay3 = 3;
            Assert.Equal("20", lblTotal.Text);
        }
    }
}
