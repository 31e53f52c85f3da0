/*
 * Base download page: shows a navigation bar without a back button and adds a secondary Exit item
 * bound to CloseAppCommand.
 */
using Xamarin.Forms;

namespace TripUpload.Views
{
    public class BaseDownloadPage : ContentPage
    {
        public BaseDownloadPage()
        {
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetHasBackButton(this, false);

            string exitButtonImageFilePath = "Select64.png";

            ToolbarItem tbiExit = new ToolbarItem()
            {
                Text = "Exit",
                Icon = exitButtonImageFilePath,
                Order = ToolbarItemOrder.Secondary,
            };
            // Bound by path, so it resolves against whatever BindingContext the page later
            // receives.
            tbiExit.SetBinding(MenuItem.CommandProperty, "CloseAppCommand");
            ToolbarItems.Add(tbiExit);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so the page stays.
            return true;
        }
    }
}
