/*
 * Supplies a Syncfusion data grid style that paints selected rows light blue and alternating rows
 * silver.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace DaldaNor
{
    public class CustomGridStyle : DataGridStyle
    {
        public CustomGridStyle ()
        {
        }

        public override Color GetSelectionBackgroundColor()
        {
            return Color.LightBlue;
        }

        public override Color GetAlternatingRowBackgroundColor()
        {
            return Color.Silver;
        }
    }
}
