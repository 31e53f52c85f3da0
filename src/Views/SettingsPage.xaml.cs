/*
 * Pressing return in either the web service URL or API key entry runs the bound view model's save
 * command.
 */
using TripUpload.ViewModels;
using Xamarin.Forms.Xaml;

namespace TripUpload.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : BasePage
	{
		public SettingsPageModel ViewModel => (SettingsPageModel)BindingContext;

		public SettingsPage()
		{
			InitializeComponent();
			// ViewModel is read when the event fires, so BindingContext may be set after
			// construction but must be set before entry.
			txtWebServiceUrl.Completed += (s, e) => ViewModel.SaveCommand.Execute(null);
			txtApiKey.Completed += (s, e) => ViewModel.SaveCommand.Execute(null);
		}
	}
}
