/*
 * Syncfusion SfDataGrid style that paints header backgrounds white and draws both horizontal and
 * vertical lines between cells.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace TripUpload.Custom_Classes
{
    public class ExcelDataGridStyle : DataGridStyle
    {
        public ExcelDataGridStyle()
        {
            
        }

        public override Color GetHeaderBackgroundColor()
        {
            return Color.White;
        }

        public override GridLinesVisibility GetGridLinesVisibility()
        {
            return GridLinesVisibility.Both;
        }
    }
}
