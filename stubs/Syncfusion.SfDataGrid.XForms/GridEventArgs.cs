// Stand-in for the Syncfusion.SfDataGrid.XForms package: the arguments of the grid's events.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    /// <summary>
    /// Asks for a row's height: RowIndex 0 is the header, 1 the first shown item. A handler that
    /// sets Height must also set Handled.
    /// </summary>
    public class QueryRowHeightEventArgs : EventArgs
    {
        public QueryRowHeightEventArgs(int rowIndex, double height)
        {
            RowIndex = rowIndex;
            Height = height;
        }

        public int RowIndex { get; }

        public double Height { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// Asks for a record cell's background colour. A handler that sets it must also set Handled.
    /// </summary>
    public class QueryCellStyleEventArgs : EventArgs
    {
        public QueryCellStyleEventArgs(int rowIndex, int columnIndex, GridColumn column, object rowData, object cellValue)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Column = column;
            RowData = rowData;
            CellValue = cellValue;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }

        public GridColumn Column { get; }

        public object RowData { get; }

        public object CellValue { get; }

        public Color BackgroundColor { get; set; } = Color.Default;

        public bool Handled { get; set; }
    }
}
