/*
 * Code-behind for the XAML-compiled download page, inheriting the Exit item and back-press
 * handling from BaseDownloadPage.
 */
using Xamarin.Forms.Xaml;
using TripUpload;

namespace TripUpload.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]    
    public partial class DownloadPage : BaseDownloadPage
    {
        public DownloadPage()
        {
            InitializeComponent();
        }
    }
}
