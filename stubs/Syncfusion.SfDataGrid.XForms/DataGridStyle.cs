// Stand-in for the Syncfusion.SfDataGrid.XForms package: the colours the grid paints its rows
// with; a subclass overrides the ones it wants changed.
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class DataGridStyle
    {
        public virtual Color GetHeaderBackgroundColor()
        {
            return Color.LightGray;
        }

        public virtual Color GetRecordBackgroundColor()
        {
            return Color.White;
        }

        public virtual Color GetAlternatingRowBackgroundColor()
        {
            return Color.WhiteSmoke;
        }

        public virtual Color GetSelectionBackgroundColor()
        {
            return Color.LightSkyBlue;
        }
    }
}
