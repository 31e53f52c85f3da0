/*
 * Base content page that shows a navigation bar and adds four secondary toolbar items: Download
 * Data, Settings, Check for Updates and Exit. Each is bound by property name to a command on the
 * page's BindingContext, so the view model assigned later must expose those names for the items to
 * act.
 */
using Xamarin.Forms;

namespace TripUpload.Views
{
    public class BasePage : ContentPage
    {
        public BasePage()
        {
            NavigationPage.SetHasNavigationBar(this, true);

            // One image file serves as the icon for all four items.
            string settingsButtonImageFilePath = "Select64.png";            

            ToolbarItem tbiDownloadData = new ToolbarItem()
            {
                Text = "Download Data",
                Icon = settingsButtonImageFilePath,
                Order = ToolbarItemOrder.Secondary,
            };
            // The path is resolved at runtime against the BindingContext, not at construction.
            tbiDownloadData.SetBinding(MenuItem.CommandProperty, "DownloadDataCommand");
            ToolbarItems.Add(tbiDownloadData);

            ToolbarItem tbiSettings = new ToolbarItem()
            {
                Text = "Settings",
                Icon = settingsButtonImageFilePath,
                Order = ToolbarItemOrder.Secondary,
            };
            tbiSettings.SetBinding(MenuItem.CommandProperty, "SettingsCommand");
            ToolbarItems.Add(tbiSettings);

            ToolbarItem tbiCheckForUpdate = new ToolbarItem()
            {
                Text = "Check for Updates",
                Icon = settingsButtonImageFilePath,
                Order = ToolbarItemOrder.Secondary
            };
            tbiCheckForUpdate.SetBinding(MenuItem.CommandProperty, "CheckForUpdateCommand");
            ToolbarItems.Add(tbiCheckForUpdate);

            ToolbarItem tbiExit = new ToolbarItem()
            {
                Text = "Exit",
                Icon = settingsButtonImageFilePath,
                Order = ToolbarItemOrder.Secondary
            };
            tbiExit.SetBinding(MenuItem.CommandProperty, "CloseAppCommand");
            ToolbarItems.Add(tbiExit);
        }

        /// <summary>
        /// The back button stays visible in the bar here, unlike BaseDownloadPage, yet the hardware
        /// back press is still consumed by returning true.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
