// Stand-in for the Syncfusion.Expander.XForms package: an accordion whose items are all
// expanded: each item's header, then its content, in one vertical StackLayout.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.Accordion
{
    public class AccordionItem : BindableObject
    {
        private View header;
        private View content;

        public View Header
        {
            get
            {
                return header;
            }
            set
            {
                header = value;
                OnPropertyChanged();
            }
        }

        public View Content
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
                OnPropertyChanged();
            }
        }
    }

    public class SfAccordion : ContentView
    {
        private readonly StackLayout stack = new StackLayout { Orientation = StackOrientation.Vertical };
        private readonly List<AccordionItem> followed = new List<AccordionItem>();

        public SfAccordion()
        {
            Items.CollectionChanged += OnItemsChanged;
            Content = stack;
        }

        public ObservableCollection<AccordionItem> Items { get; } = new ObservableCollection<AccordionItem>();

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clear() tells no old items, so the items followed are kept here.
            foreach (AccordionItem item in followed)
            {
                item.PropertyChanged -= OnItemChanged;
            }
            followed.Clear();
            foreach (AccordionItem item in Items)
            {
                item.PropertyChanged += OnItemChanged;
                followed.Add(item);
            }
            Rebuild();
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AccordionItem.Header) || e.PropertyName == nameof(AccordionItem.Content))
            {
                Rebuild();
            }
        }

        /// <summary>
        /// Every item is laid out expanded, and nothing collapses it. The package's accordion
        /// instead expands and collapses each item's content when its header is tapped.
        /// </summary>
        private void Rebuild()
        {
            stack.Children.Clear();
            foreach (AccordionItem item in Items)
            {
                if (item.Header != null)
                {
                    stack.Children.Add(item.Header);
                }
                if (item.Content != null)
                {
                    stack.Children.Add(item.Content);
                }
            }
        }
    }
}
