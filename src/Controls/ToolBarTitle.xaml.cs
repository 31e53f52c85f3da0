/*
 * Toolbar title layout built from compiled XAML markup.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TripUpload.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolBarTitle : StackLayout
    {
        public ToolBarTitle()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates lblTitle; build 42 shows "Trip
            // Upload v42".
            lblTitle.Text = "Trip Upload v" + AppInfo.BuildString;
        }
    }
}
