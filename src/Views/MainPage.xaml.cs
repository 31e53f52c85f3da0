/*
 * Code-behind for the main page. Each time the page appears, it gives the bound MainPageModel the
 * trip-catch grid. It also passes vessel picker changes to the model and clears the model's
 * committed flag whenever a grid cell begins or ends editing.
 */
using Syncfusion.SfDataGrid.XForms;
using System;
using TripUpload.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TripUpload.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : BasePage
    {
        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetTitleView(this, new Controls.ToolBarTitle());
            dgTripCatch.LiveDataUpdateMode = Syncfusion.Data.LiveDataUpdateMode.AllowChildViewUpdate;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set again on each appearance, so the model always refers to this page's grid.
            ViewModel.DataGrid = dgTripCatch;
        }

        /// <summary>
        /// The cast throws if BindingContext is set to some other type, and yields null when no
        /// context is set.
        /// </summary>
        public MainPageModel ViewModel => (MainPageModel)BindingContext;

        async void PckVessel_SelectedIndexChanged(object sender, EventArgs e)
        {
            await ViewModel.SelectVessel();
        }
        void DgTripCatch_CurrentCellBeginEdit(object sender, GridCurrentCellBeginEditEventArgs e)
        {
            // Both the start and the end of a cell edit mark the model's data as uncommitted.
            ViewModel.IsCommitted = false;
        }
        void DgTripCatch_CurrentCellEndEdit(object sender, GridCurrentCellEndEditEventArgs e)
        {
            ViewModel.IsCommitted = false;
        }
        private void DgTripCatch_GridTapped(object sender, GridTappedEventArgs e)
        {
        }
    }
}
