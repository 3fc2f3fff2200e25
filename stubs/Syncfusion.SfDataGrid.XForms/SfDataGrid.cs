// Stand-in for the Syncfusion.SfDataGrid.XForms package: a data grid built of plain Forms views.
// Its content is one StackLayout: a header Grid of Labels, then one Grid of Labels per shown item
// (tapping it selects the item), then a "Load more" Button.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class SfDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SfDataGrid)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

        private const double DefaultRowHeight = 40;
        private const double LineHeight = 20;
        private const double CellPadding = 5;

        /// <summary>
        /// The rows sit in a StackLayout with no ScrollView, so this grid never scrolls its own
        /// rows. The package's grid scrolls them itself.
        /// </summary>
        private readonly StackLayout rows = new StackLayout { Spacing = 0 };
        private readonly Button loadMoreButton;
        private readonly GridDataView view;
        private readonly List<object> selectedItems = new List<object>();
        private List<object> shownItems = new List<object>();
        private DataGridStyle gridStyle = new DataGridStyle();
        private bool allowLoadMore;
        private ICommand loadMoreCommand;
        private bool isBusy;
        private int alternationCount = 1;

        public SfDataGrid()
        {
            view = new GridDataView(Refresh);
            Columns.CollectionChanged += (sender, e) => Refresh();
            loadMoreButton = new Button { Text = "Load more", Command = new Command(LoadMore) };
            Content = rows;
            Refresh();
        }

        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<QueryRowHeightEventArgs> QueryRowHeight;

        public event EventHandler<QueryCellStyleEventArgs> QueryCellStyle;

        /// <summary>
        /// The items; an INotifyCollectionChanged source is followed.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        /// <summary>
        /// The filtering view of ItemsSource; null while there is none.
        /// </summary>
        public GridDataView View
        {
            get { return ItemsSource == null ? null : view; }
        }

        public DataGridStyle GridStyle
        {
            get
            {
                return gridStyle;
            }
            set
            {
                gridStyle = value ?? new DataGridStyle();
                Refresh();
            }
        }

        public bool AllowLoadMore
        {
            get
            {
                return allowLoadMore;
            }
            set
            {
                allowLoadMore = value;
                UpdateLoadMore();
            }
        }

        public ICommand LoadMoreCommand
        {
            get
            {
                return loadMoreCommand;
            }
            set
            {
                loadMoreCommand = value;
                UpdateLoadMore();
            }
        }

        /// <summary>
        /// True while more items load: the Load more button is hidden meanwhile.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                UpdateLoadMore();
            }
        }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        /// <summary>
        /// With 2 or more, every row whose index modulo AlternationCount is not 0 takes the
        /// style's alternating colour.
        /// </summary>
        public int AlternationCount
        {
            get
            {
                return alternationCount;
            }
            set
            {
                alternationCount = value;
                Refresh();
            }
        }

        public ColumnSizer ColumnSizer { get; set; } = ColumnSizer.None;

        // Kept as given: this grid neither sorts, drags columns nor makes columns of its own.
        public bool AllowSorting { get; set; }

        public bool AllowDraggingColumn { get; set; }

        public bool AllowTriStateSorting { get; set; }

        public bool AllowMultiSorting { get; set; }

        public bool AutoGenerateColumns { get; set; }

        /// <summary>
        /// The height that fits row rowIndex's text (0 is the header, 1 the first shown item).
        /// </summary>
        public double GetRowHeight(int rowIndex)
        {
            if (rowIndex < 1 || rowIndex > shownItems.Count)
            {
                return DefaultRowHeight;
            }
            object item = shownItems[rowIndex - 1];
            int lines = Columns.Select(c => Format(ReadValue(item, c.MappingName)).Split('\n').Length).DefaultIfEmpty(1).Max();
            return Math.Max(DefaultRowHeight, lines * LineHeight + 2 * CellPadding);
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldObserved)
            {
                oldObserved.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newObserved)
            {
                newObserved.CollectionChanged += OnCollectionChanged;
            }
            selectedItems.Clear();
            view.Source = newValue;
            Refresh();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<object> items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            selectedItems.RemoveAll(item => !items.Contains(item));
            Refresh();
        }

        /// <summary>
        /// Each change rebuilds the header and every shown row as new views, and raises
        /// QueryRowHeight and QueryCellStyle again for all of them. The package's grid virtualizes
        /// its rows and creates views only for the rows in sight.
        /// </summary>
        private void Refresh()
        {
            List<GridColumn> columns = Columns.ToList();
            shownItems = view.VisibleItems();

            rows.Children.Clear();
            rows.Children.Add(BuildHeader(columns));
            for (int i = 0; i < shownItems.Count; i++)
            {
                rows.Children.Add(BuildRow(shownItems[i], i, columns));
            }
            // While load more is offered, the button always sits right after the last row. The
            // package's grid shows its load more view only once the rows are scrolled to the end.
            rows.Children.Add(loadMoreButton);
            UpdateLoadMore();
        }

        private Grid BuildHeader(List<GridColumn> columns)
        {
            Grid header = NewRow(columns, 0);
            header.BackgroundColor = gridStyle.GetHeaderBackgroundColor();
            for (int i = 0; i < columns.Count; i++)
            {
                Label label = new Label
                {
                    Text = columns[i].HeaderText,
                    HorizontalTextAlignment = columns[i].TextAlignment,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(label, i);
                header.Children.Add(label);
            }
            return header;
        }

        private Grid BuildRow(object item, int index, List<GridColumn> columns)
        {
            int rowIndex = index + 1;
            Grid row = NewRow(columns, rowIndex);
            row.BindingContext = item;

            bool selected = selectedItems.Contains(item);
            if (selected)
            {
                row.BackgroundColor = gridStyle.GetSelectionBackgroundColor();
            }
            else if (AlternationCount > 1 && index % AlternationCount != 0)
            {
                row.BackgroundColor = gridStyle.GetAlternatingRowBackgroundColor();
            }
            else
            {
                row.BackgroundColor = gridStyle.GetRecordBackgroundColor();
            }

            for (int i = 0; i < columns.Count; i++)
            {
                object value = ReadValue(item, columns[i].MappingName);
                QueryCellStyleEventArgs style = new QueryCellStyleEventArgs(rowIndex, i, columns[i], item, value);
                QueryCellStyle?.Invoke(this, style);

                Label label = new Label
                {
                    Text = Format(value),
                    HorizontalTextAlignment = columns[i].TextAlignment,
                    VerticalTextAlignment = TextAlignment.Center
                };
                if (style.Handled && style.BackgroundColor != Color.Default)
                {
                    label.BackgroundColor = style.BackgroundColor;
                }
                Grid.SetColumn(label, i);
                row.Children.Add(label);
            }

            row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnRowTapped(item)) });
            return row;
        }

        private Grid NewRow(List<GridColumn> columns, int rowIndex)
        {
            Grid row = new Grid { Padding = new Thickness(CellPadding, 0), ColumnSpacing = CellPadding, RowSpacing = 0 };
            foreach (GridColumn column in columns)
            {
                ColumnSizer sizer = column.ColumnSizer != ColumnSizer.None ? column.ColumnSizer : ColumnSizer;
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = sizer == ColumnSizer.Star ? GridLength.Star : GridLength.Auto });
            }

            QueryRowHeightEventArgs height = new QueryRowHeightEventArgs(rowIndex, DefaultRowHeight);
            QueryRowHeight?.Invoke(this, height);
            row.HeightRequest = height.Handled ? height.Height : DefaultRowHeight;
            return row;
        }

        private void OnRowTapped(object item)
        {
            if (SelectionMode == SelectionMode.None)
            {
                return;
            }

            List<object> added = new List<object>();
            List<object> removed = new List<object>();
            bool wasSelected = selectedItems.Contains(item);
            if (SelectionMode == SelectionMode.Multiple && wasSelected)
            {
                selectedItems.Remove(item);
                removed.Add(item);
            }
            else if (SelectionMode == SelectionMode.Multiple)
            {
                selectedItems.Add(item);
                added.Add(item);
            }
            else if (SelectionMode == SelectionMode.SingleDeselect && wasSelected)
            {
                selectedItems.Clear();
                removed.Add(item);
            }
            else
            {
                removed.AddRange(selectedItems.Where(s => !Equals(s, item)));
                selectedItems.Clear();
                selectedItems.Add(item);
                added.Add(item);
            }

            Refresh();
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(added, removed));
        }

        private void LoadMore()
        {
            if (!IsBusy && LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
            {
                LoadMoreCommand.Execute(null);
            }
        }

        private void UpdateLoadMore()
        {
            bool offered = AllowLoadMore && LoadMoreCommand != null;
            loadMoreButton.IsVisible = offered && !IsBusy;
            loadMoreButton.IsEnabled = offered && !IsBusy;
        }

        private static object ReadValue(object item, string mappingName)
        {
            if (item == null || string.IsNullOrEmpty(mappingName))
            {
                return null;
            }
            PropertyInfo property = item.GetType().GetProperty(mappingName, BindingFlags.Public | BindingFlags.Instance);
            return property?.GetValue(item);
        }

        private static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }
    }
}
