// Stand-in for the Syncfusion.SfDataGrid.XForms package: grid columns and the grid's enums.
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// How a column's width is found. Star columns share the free width; the others take the
    /// width of their text. None on a column means the grid's own ColumnSizer.
    /// </summary>
    public enum ColumnSizer
    {
        None,
        LastColumnFill,
        SizeToCells,
        SizeToHeader,
        Star,
        Auto
    }

    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public class GridColumn
    {
        private string headerText;

        /// <summary>
        /// The name of the item property the column shows.
        /// </summary>
        public string MappingName { get; set; }

        /// <summary>
        /// The header's text; the MappingName when not set.
        /// </summary>
        public string HeaderText
        {
            get { return headerText ?? MappingName; }
            set { headerText = value; }
        }

        public ColumnSizer ColumnSizer { get; set; }

        public TextAlignment TextAlignment { get; set; } = TextAlignment.Start;
    }

    /// <summary>
    /// A column that shows its value as text.
    /// </summary>
    public class GridTextColumn : GridColumn
    {
    }
}
