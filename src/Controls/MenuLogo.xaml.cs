/*
 * A content view whose constructor only loads its compiled XAML layout.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TripUpload.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuLogo : ContentView
    {
        public MenuLogo()
        {
            InitializeComponent();
        }
    }
}
