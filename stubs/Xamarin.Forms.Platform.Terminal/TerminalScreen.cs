// Stand-in for the renderers of a Xamarin.Forms platform: lists what a page shows, one numbered line per
// visible view, walking the Forms element tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Platform.Terminal
{
    /// <summary>A line of the screen: its id ("1", "t1", "m1"), kind, shown text and the element behind it.</summary>
    public sealed class ScreenItem
    {
        public string Id;
        public string Kind;
        public string Text;
        public string Detail = "";
        public Element Element;
        public ListView List;
        public int Index;

        public override string ToString()
        {
            var indent = "\n" + new string(' ', Math.Max(3, Id.Length) + Kind.Length + 4);
            return $"{Id,3}. {Kind}: {(Text ?? "").Replace("\r", "").Replace("\n", indent)}{Detail}";
        }
    }

    public sealed class TerminalScreen
    {
        static Dictionary<string, string> colorNames;
        readonly string prefix;
        int count;

        public List<ScreenItem> Items { get; } = new List<ScreenItem>();

        /// <summary>The toolbar items (t1, t2, ...) then the visible views of page (prefix + 1, 2, ...).</summary>
        public TerminalScreen(Page page, IEnumerable<ToolbarItem> toolbar, string prefix)
        {
            this.prefix = prefix;
            foreach (var item in toolbar)
            {
                Items.Add(new ScreenItem { Id = "t" + (Items.Count + 1), Kind = "toolbar", Text = item.Text, Element = item, Detail = item.IsEnabled ? "" : " (disabled)" });
            }
            Walk(page);
        }

        ScreenItem Add(string kind, string text, Element element, string detail = "")
        {
            var item = new ScreenItem { Id = prefix + ++count, Kind = kind, Text = text, Element = element, Detail = detail };
            Items.Add(item);
            return item;
        }

        void Walk(Element e)
        {
            // Only IsVisible hides a view here, so a view with zero opacity, no size or placed off
            // screen is still listed, since nothing is laid out.
            if (e == null || e is VisualElement ve && !ve.IsVisible)
            {
                return;
            }
            if (e is View view && !(e is Button) && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                // Views inside a tappable view become part of its single line and get no id of
                // their own, so they can be reached only through the tap.
                Add("tap", Join(view), view);
                return;
            }
            switch (e)
            {
                case Label label:
                    if (!string.IsNullOrWhiteSpace(LabelText(label)))
                    {
                        Add("label", LabelText(label), label);
                    }
                    return;
                case Button button:
                    Add("button", button.Text, button, button.IsEnabled ? "" : " (disabled)");
                    return;
                case InputView input:
                    Add(input is SearchBar ? "search" : input is Editor ? "editor" : "entry", InputText(input), input);
                    return;
                case Switch sw:
                    Add("switch", sw.IsToggled ? "on" : "off", sw);
                    return;
                case CheckBox box:
                    Add("checkbox", box.IsChecked ? "on" : "off", box);
                    return;
                case Picker picker:
                    // Only the first 12 items are printed, though pick matches against all of
                    // them.
                    var shown = picker.Items.Take(12).ToList();
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    var items = $"  [{string.Join(" | ", shown)}{(picker.Items.Count > shown.Count ? " | ..." : "")}]";
                    var text = string.IsNullOrEmpty(picker.Title) ? selected : picker.Title;
                    Add("picker", text, picker, (string.IsNullOrEmpty(picker.Title) ? "" : " = " + selected) + items);
                    return;
                case Image image:
                    Add("image", Source(image.Source), image);
                    return;
                case ListView list:
                    WalkList(list);
                    return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
            {
                Walk(child);
            }
        }

        /// <summary>Rows are the cells the ListView makes from its ItemTemplate, bound to their items (no grouping).</summary>
        void WalkList(ListView list)
        {
            Walk(((IListViewController)list).HeaderElement);
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                // Rows whose ViewCell view is hidden are left out, while other cells are always
                // listed. The index keeps counting over skipped rows, so Index still matches the
                // templated item's position.
                if (!(cells[i] is ViewCell cell) || cell.View == null || cell.View.IsVisible)
                {
                    var chosen = list.SelectedItem != null && Equals(list.SelectedItem, cells[i].BindingContext);
                    var row = Add("row", Join(cells[i]), cells[i], chosen ? "  (selected)" : "");
                    row.List = list;
                    row.Index = i;
                }
            }
            Walk(((IListViewController)list).FooterElement);
        }

        /// <summary>The element itself or its first visible descendant holding a TapGestureRecognizer.</summary>
        public static View FindTap(Element e)
        {
            if (e == null || e is VisualElement ve && !ve.IsVisible)
            {
                return null;
            }
            if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                return view;
            }
            var children = e is ViewCell cell ? new Element[] { cell.View } : ((IElementController)e).LogicalChildren.ToArray();
            return children.Select(FindTap).FirstOrDefault(v => v != null);
        }

        /// <summary>The texts of an element and its visible descendants on one line.</summary>
        public static string Join(Element e)
        {
            var parts = new List<string>();
            Collect(e, parts);
            return string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Replace("\r", "").Replace("\n", " / ")));
        }

        static void Collect(Element e, List<string> parts)
        {
            if (e == null || e is VisualElement ve && !ve.IsVisible)
            {
                return;
            }
            switch (e)
            {
                case Label label: parts.Add(LabelText(label)); return;
                case Button button: parts.Add("[" + button.Text + "]"); return;
                case InputView input: parts.Add(InputText(input)); return;
                case Switch sw: parts.Add(sw.IsToggled ? "on" : "off"); return;
                case CheckBox box: parts.Add(box.IsChecked ? "[x]" : "[ ]"); return;
                case Image image: parts.Add("image " + Source(image.Source)); return;
                case ViewCell cell: Collect(cell.View, parts); return;
                case TextCell text: parts.Add(text.Text); parts.Add(text.Detail); return;
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
            {
                Collect(child, parts);
            }
        }

        static string LabelText(Label label)
        {
            var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            // A non-default text color is printed in braces after the text, as a Color field name
            // or its hex value.
            return string.IsNullOrWhiteSpace(text) || label.TextColor.IsDefault ? text : text + " {" + ColorName(label.TextColor) + "}";
        }

        static string InputText(InputView input)
        {
            if (string.IsNullOrEmpty(input.Text))
            {
                return "(" + (string.IsNullOrEmpty(input.Placeholder) ? "empty" : input.Placeholder) + ")";
            }
            return input is Entry entry && entry.IsPassword ? new string('*', input.Text.Length) : "\"" + input.Text + "\"";
        }

        static string Source(ImageSource source)
        {
            return source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source == null ? "(none)" : "(" + source.GetType().Name + ")";
        }

        /// <summary>The name of a Color field (Red, Green, ...) with that value, else its hex.</summary>
        static string ColorName(Color color)
        {
            colorNames ??= typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(Color) && f.Name != "Default")
                .GroupBy(f => ((Color)f.GetValue(null)).ToHex()).ToDictionary(g => g.Key, g => g.First().Name);
            return colorNames.TryGetValue(color.ToHex(), out var name) ? name : color.ToHex();
        }
    }
}
