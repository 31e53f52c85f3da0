/*
 * Holds the bindable state and commands shared by the page models built on FreshMvvm. Title,
 * heading, busy flag, page-enabled flag and loading text each raise a change notification when
 * set. ScreenLoading and ScreenFinished flip IsBusy and IsPageEnabled together, and the navigation
 * commands wrap a page push between them so the page stays locked while navigating. Update checks
 * go through UpdateManager and, once the user confirms, push its update page onto the main page's
 * navigation stack. Platform checks choose the iOS padding and limit app closing to Android.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using FreshMvvm;
using TripUpload.Updating;
using TripUpload.Interfaces;

namespace TripUpload.ViewModels
{
    /// <summary>
    /// Derived page models inherit these members. CheckForUpdateCommand and SettingsCommand are
    /// created once in the constructor, while DownloadDataCommand and CloseAppCommand are
    /// expression-bodied and build a new Command on every read.
    /// </summary>
    public class BasePageModel : FreshBasePageModel
    {
        private string m_strTitle = string.Empty;
        public string Title
        {
            get => m_strTitle;
            set
            {
                m_strTitle = value;
                // The notification is raised on every assignment, even when the value is
                // unchanged, so bound views refresh each time; the other setters here follow the
                // same pattern.
                RaisePropertyChanged("Title");
            }
        }

        private string m_strHeading = string.Empty;
        public string Heading
        {
            get => m_strHeading;
            set
            {
                m_strHeading = value;
                RaisePropertyChanged("Heading");
            }
        }

        private bool m_isBusy;
        public bool IsBusy
        {
            get
            {
                return m_isBusy;
            }
            set
            {
                m_isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        private bool m_isPageEnabled;
        public bool IsPageEnabled
        {
            get => m_isPageEnabled;
            set
            {
                m_isPageEnabled = value;
                RaisePropertyChanged("IsPageEnabled");
            }
        }

        /// <summary>
        /// This default is shown until ScreenLoading supplies its own message, and ScreenFinished
        /// never resets it.
        /// </summary>
        private string m_loadingText = "Loading ...";
        public string LoadingText
        {
            get => m_loadingText;
            set
            {
                m_loadingText = value;
                RaisePropertyChanged("LoadingText");
            }
        }

        public bool IsWindowsPhone => Device.OS == TargetPlatform.WinPhone;
        public Thickness MyPadding
        {
            get
            {
                // On iOS the top inset is 25 instead of 10; every other platform gets an even 10
                // on all four sides.
                if (Device.OS == TargetPlatform.iOS)
                {
                    return new Thickness(10, 25, 10, 10);
                }
                return new Thickness(10, 10, 10, 10);
            }
        }
        public string AppVersion
        {
            get
            {
                return AppInfo.VersionString;
            }
        }
        public BasePageModel()
        {
            // The backing fields are assigned directly, so no change notifications fire during
            // construction.
            m_isPageEnabled = true;
            m_isBusy = false;
            CheckForUpdateCommand = new Command(DoCheckForUpdate);
            SettingsCommand = new Command(Settings);
        }


        /// <summary>
        /// A true result from CheckForUpdates is treated as an available update. The update page is
        /// pushed only if the user answers Yes, and a false result shows the latest-version message
        /// instead.
        /// </summary>
        private async void DoCheckForUpdate()
        {
            var checkedForUpdate = await UpdateManager.CheckForUpdates();

            if (checkedForUpdate)
            {
                // Ask user if they would like to download the update
                var installUpdate = await CoreMethods.DisplayAlert("Update", "There is an update available! Do you wish to install?", "Yes", "No");
                if (installUpdate)
                {
                    // Push our update page
                    await Application.Current.MainPage.Navigation.PushAsync(new UpdateManager.UpdateUIPage());
                }

            }
            else
            {
                await CoreMethods.DisplayAlert("Update", "You are already using the latest version.", "Ok");
            }

        }

        /// <summary>
        /// Locks the page, waits 50 ms, pushes DownloadPageModel and then unlocks it. The finally
        /// block unlocks again, so an exception still leaves the page enabled after the error
        /// alert.
        /// </summary>
        public Command DownloadDataCommand => new Command(async () =>
        {
            try
            {
                await ScreenLoading("Please Wait ...");
                await Task.Delay(50);
                await CoreMethods.PushPageModel < DownloadPageModel>(true);
                await ScreenFinished();
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                await ScreenFinished();
            }
        });

        public Command CheckForUpdateCommand { get; }

        private async void Settings()
        {
            try
            {
                await ScreenLoading("Please Wait ...");
                await Task.Delay(50);
                await CoreMethods.PushPageModel<SettingsPageModel>(true);
                await ScreenFinished();
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                await ScreenFinished();
            }
        }

        public Command SettingsCommand { get; }
        /// <summary>
        /// The app is closed only on Android. On other platforms a Yes answer does nothing beyond
        /// the ScreenFinished call in finally.
        /// </summary>
        public Command CloseAppCommand => new Command(async () =>
        {
            try
            {
                var option = await CoreMethods.DisplayAlert("Alert", "Are you sure you wish to exit the app.", "Yes", "No");
                if (option)
                {
                    if(Device.OS == TargetPlatform.Android)
                    {
                        DependencyService.Get<IAndroidMethods>().CloseApp();
                    }
                }
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                await ScreenFinished();
            }

        });

        /// <summary>
        /// Sets the message, then disables the page and marks it busy; ScreenFinished reverses only
        /// the two flags.
        /// </summary>
        protected async Task ScreenLoading(string message = "Loading...")
        {
            // make the long running process a task and run it asynchronously
            // which allows the UI thread to continue updating
            await Task.Run(() =>
            {
                LoadingText = message;
                IsPageEnabled = false;
                IsBusy = true;
            });
        }

        protected async Task ScreenFinished()
        {
            // make the long running process a task and run it asynchronously
            // which allows the UI thread to continue updating
            await Task.Run(() =>
            {
                IsPageEnabled = true;
                IsBusy = false;
            });
        }
    }
}
