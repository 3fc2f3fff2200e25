// Stand-in for the Syncfusion.SfDataGrid.XForms package: the grid's view of its items, which
// filters them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridDataView
    {
        private readonly Action refreshed;

        internal GridDataView(Action refreshed)
        {
            this.refreshed = refreshed;
        }

        /// <summary>
        /// Keeps the items it accepts; null keeps them all. Takes effect at RefreshFilter.
        /// </summary>
        public Predicate<object> Filter { get; set; }

        internal IEnumerable Source { get; set; }

        public void RefreshFilter()
        {
            refreshed();
        }

        internal List<object> VisibleItems()
        {
            if (Source == null)
            {
                return new List<object>();
            }
            Predicate<object> filter = Filter;
            return Source.Cast<object>().Where(item => filter == null || filter(item)).ToList();
        }
    }
}
