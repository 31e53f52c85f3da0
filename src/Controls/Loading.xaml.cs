/*
 * Code-behind for a StackLayout whose content comes from its compiled XAML at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TripUpload.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Loading : StackLayout
	{
		public Loading()
		{
			InitializeComponent ();
		}
	}
}
