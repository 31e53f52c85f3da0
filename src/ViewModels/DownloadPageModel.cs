/*
 * Downloads reference data from TripCatchApi into the local App.Database and reports progress to a
 * bound page. The constructor starts SyncData on a background task. SyncData checks the network,
 * replaces products, vehicles and trip journals in that order, and then removes trip catches using
 * a cutoff seven days back. Each table download clears its local table, inserts the fetched
 * records one at a time while updating SyncProcess and SyncStatus, and prepends a Done or Failed
 * entry to SyncResult. SyncFinished becomes true when the run ends, and CloseCommand pops the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using TripUpload.Models;
using TripUpload.Databases.Models;
using TripUpload.Helpers;
using TripUpload.RestApi;

using FreshMvvm;
using Xamarin.Forms;

namespace TripUpload.ViewModels
{
    public class DownloadPageModel : BasePageModel
    {
        public DownloadPageModel()
        {
            SyncStatus = "Please wait...";
            SyncFinished = false;
            CloseCommand = new Command(Close);
            // The task is not awaited, so construction returns at once and SyncData reports only
            // through the bound properties and an error alert.
            Task.Run(() =>
            {
                SyncData();
            });
        }

        private string m_strSyncStatus;

        public string SyncStatus
        {
            get => m_strSyncStatus;
            set
            {
                m_strSyncStatus = value;
                RaisePropertyChanged("SyncStatus");
            }
        }

        private string m_strSyncResult;

        public string SyncResult
        {
            get => m_strSyncResult;
            set
            {
                m_strSyncResult = value;
                RaisePropertyChanged("SyncResult");
            }
        }

        private bool m_blnSyncFinished;

        public bool SyncFinished
        {
            get => m_blnSyncFinished;
            set
            {
                m_blnSyncFinished = value;
                RaisePropertyChanged("SyncFinished");
            }
        }

        private double m_dblSyncProcess;

        public double SyncProcess
        {
            get => m_dblSyncProcess;
            set
            {
                m_dblSyncProcess = value;
                RaisePropertyChanged("SyncProcess");
            }
        }

        private void UpdateProgressBar(int intCurrStep, int intTotalSteps, string strTableName)
        {
            // Integer steps are converted to double before dividing. For example, step 3 of 8
            // gives 0.375, which shows as 37% because the cast to int truncates. The total is
            // never zero here, because the loops call this only while records remain.
            double dblProgress = ((intCurrStep * 1.0) / (intTotalSteps * 1.0));
            int intPercentage = (int)(dblProgress * 100);
            string strPercentage = "(" + intPercentage + "%)";
            // SyncProcess holds the fraction from 0 to 1, not the percentage.
            SyncProcess = dblProgress;
            SyncStatus = "Downloading " + strTableName + "..." + strPercentage;
        }

        private async void SyncData()
        {
            try
            {
                SyncFinished = false;
                SyncResult = "";

                // When offline, the failure message is set and no table is touched; finally sets
                // SyncFinished again.
                if (await Network.CheckConnection())
                {
                    // Each download catches its own exceptions, so one failed table does not stop
                    // the later ones. The outer catch handles only the connection check, the
                    // trip-catch removal and the delay.
                    await DownloadProducts();
                    await DownloadVehicles();
                    await DownloadTripJournals();
                    // The cutoff passed is seven days before the current local time.
                    await App.Database.RemoveAllTripCatchs(DateTime.Now.AddDays(-7));

                    // show data section
                    await Task.Delay(500);
                    SyncStatus = "Download Data Completed!";
                }
                else
                {
                    SyncStatus = "Download Data Error!";
                    SyncFinished = true;
                    SyncResult = "Unable to connect to Web Host. Please check the wifi connection or application settings.";
                }
            }
            catch (Exception e)
            {
                // The alert is marshalled to the main thread because this method runs on the
                // background task started by the constructor.
                Device.BeginInvokeOnMainThread(async () => await CoreMethods.DisplayAlert("Error", e.Message, "OK"));
                SyncStatus = "Error. Please try again!";
            }
            finally
            {
                SyncFinished = true;
            }
        }

        private async Task DownloadProducts()
        {
            string strTableName = "Products";
            try
            {
                List<Product> lstProducts = await TripCatchApi.GetProducts();
                int intTotalRecords = lstProducts.Count;
                // The local table is cleared only after the fetch succeeds, so a fetch failure
                // keeps the old rows. An insert failure partway through leaves only the rows
                // inserted so far.
                await App.Database.RemoveAllProducts();
                for (int i = 0; i < intTotalRecords; i++)
                {
                    await App.Database.InsertProduct(lstProducts[i]);
                    UpdateProgressBar(i + 1, intTotalRecords, strTableName);
                }
                // New entries are prepended, so after all three tables the text lists Trip
                // Journals, then Vessels, then Products.
                SyncResult = "\r\n->" + strTableName + "\r\nDone" + SyncResult;
            }
            catch (Exception e)
            {
                SyncResult = "\r\n->" + strTableName + "\r\nFailed: " + e.Message + SyncResult;
            }
        }

        private async Task DownloadVehicles()
        {
            // Vehicle progress and results are labelled "Vessels" in the user-facing text.
            string strTableName = "Vessels";
            try
            {
                List<Vehicle> lstVehicles = await TripCatchApi.GetVehicles();
                int intTotalRecords = lstVehicles.Count;
                await App.Database.RemoveAllVehicles();
                for (int i = 0; i < intTotalRecords; i++)
                {
                    await App.Database.InsertVehicle(lstVehicles[i]);
                    UpdateProgressBar(i + 1, intTotalRecords, strTableName);
                }
                SyncResult = "\r\n->" + strTableName + "\r\nDone" + SyncResult;
            }
            catch (Exception e)
            {
                SyncResult = "\r\n->" + strTableName + "\r\nFailed: " + e.Message + SyncResult;
            }
        }

        private async Task DownloadTripJournals()
        {
            string strTableName = "Trip Journals";
            try
            {
                List<TripJournal> lstTripJournals = await TripCatchApi.GetTripJournals();
                int intTotalRecords = lstTripJournals.Count;
                await App.Database.RemoveAllTripJournals();
                for (int i = 0; i < intTotalRecords; i++)
                {
                    await App.Database.InsertTripJournal(lstTripJournals[i]);
                    UpdateProgressBar(i + 1, intTotalRecords, strTableName);
                }
                SyncResult = "\r\n->" + strTableName + "\r\nDone" + SyncResult;
            }
            catch (Exception e)
            {
                SyncResult = "\r\n->" + strTableName + "\r\nFailed: " + e.Message + SyncResult;
            }
        }


        private async void Close()
        {
            // Pops this page model and passes the string "Return Data" back as data to the
            // previous page model.
            await CoreMethods.PopPageModel("Return Data", false, true);
        }

        public Command CloseCommand { get; }

    }
}
