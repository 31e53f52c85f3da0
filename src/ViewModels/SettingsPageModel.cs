/*
 * Backs the settings page. The constructor copies the stored service address and API key into
 * bindable properties, and SaveCommand writes edits back to AppSettings only when invoked.
 * ResetVesselCommand clears the stored vessel and trip journal choice and shows a confirmation
 * alert.
 */
using System;
using Xamarin.Forms;
using TripUpload.Helpers;
using TripUpload.Databases.Models;
using TripUpload.Updating;
using static TripUpload.Updating.UpdateManager;

namespace TripUpload.ViewModels
{
    public class SettingsPageModel : BasePageModel
    {
        string m_strWebServiceUrl = null;
        string m_strApiKey = null;
        string m_strVersionName = null;

        public string VersionName {
            get { return m_strVersionName; }
            set {
                m_strVersionName = value;
                // The name passed must match the property name exactly for bound controls to
                // refresh, so a rename needs this string changed too.
                RaisePropertyChanged("VersionName");
            }
        }

        public string WebServiceUrl {
            get { return m_strWebServiceUrl; }
            set
            {
                m_strWebServiceUrl = value;
                RaisePropertyChanged("WebServiceUrl");
            }
        }

        public string ApiKey
        {
            get { return m_strApiKey; }
            set
            {
                m_strApiKey = value;
                RaisePropertyChanged("ApiKey");
            }
        }

        void Save()
        {
            // Values are stored as edited, with no check that the URL is well formed or ends with
            // a slash.
            AppSettings.WebServiceUrl = WebServiceUrl;
            AppSettings.WebServiceApiKey = ApiKey;
        }

        void ResetVessel()
        {
            // -1 and Guid.Empty are the same values AppSettings returns when nothing is stored, so
            // the app then sees no vessel or trip journal selected.
            AppSettings.VesselID = -1;
            AppSettings.TripJournalID = Guid.Empty;
            CoreMethods.DisplayAlert("Alert", "Vessel Selection Reset!", "Ok");
        }

        public Command SaveCommand { get; }
        public Command ResetVesselCommand { get; }

        public SettingsPageModel()
        {
            WebServiceUrl = AppSettings.WebServiceUrl;
            ApiKey = AppSettings.WebServiceApiKey;
            // The version is read once, when the model is constructed.
            VersionName = Xamarin.Essentials.AppInfo.VersionString;
            SaveCommand = new Command(Save);
            ResetVesselCommand = new Command(ResetVessel);
        }
    }
}
