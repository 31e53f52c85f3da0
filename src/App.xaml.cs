/*
 * Sets up the app: it registers the grid licence, installs a custom page-model mapper, and shows
 * the main page model inside a named navigation container. The update manager starts when the app
 * starts, and the database opens lazily on first use.
 */
using System;
using System.IO;
using FreshMvvm;
using Syncfusion.Licensing;
using TripUpload.Databases.SQLite;
using TripUpload.Updating;
using TripUpload.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TripUpload
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        private static TUDatabase m_dbDatabase;

        public static TUDatabase Database
        {
            get
            {
                if (m_dbDatabase == null)
                {
                    m_dbDatabase = new TUDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TripUpload.db3"));
                }
                return m_dbDatabase;
            }
        }

        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense(MyDeclaration.SyncfusionKey);

            InitializeComponent();

            // Set before anything is resolved, so the main page model below is already looked up
            // through this mapper.
            FreshPageModelResolver.PageModelMapper = new MyFreshPageModelMapper();

            var objMainPage = FreshPageModelResolver.ResolvePageModel<MainPageModel>();
            MainPage = new FreshNavigationContainer(objMainPage, MyNavigationContainerNames.MainContainer);
        }

        protected override void OnStart()
        {
            UpdateManager.Init();
        }
    }
}
