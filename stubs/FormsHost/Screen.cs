// Stands in for the Android device and its Xamarin.Forms platform: the phone's screen as plain
// text. It walks the visible elements of the top page as the renderers would draw them (list and
// collection items made from their templates), naming each element by its x:Name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    /// <summary>One thing on the screen: an element, its x:Name and the text shown for it.</summary>
    public class ScreenItem
    {
        public object Element { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        /// <summary>Its own line of the screen; null for elements inside a list item, which show
        /// on the item's line.</summary>
        public string Line { get; set; }
        /// <summary>For a list item and the elements in it: the list and the item's index.</summary>
        public object List { get; set; }
        public int Index { get; set; } = -1;
        /// <summary>For elements in a list item: the item's cell or view.</summary>
        public Element ItemRoot { get; set; }
    }

    /// <summary>Walks a page into ScreenItems.</summary>
    class ScreenWalker
    {
        static readonly FieldInfo nameScopeValues =
            typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly Host host;
        readonly Dictionary<object, string> names = new Dictionary<object, string>();
        public readonly List<ScreenItem> Items = new List<ScreenItem>();

        public ScreenWalker(Host host)
        {
            this.host = host;
        }

        /// <summary>Names from the page classes' fields (x:Name fields set by InitializeComponent,
        /// or pages that build their layout in code).</summary>
        public void AddFieldNames(Page page)
        {
            for (Type t = page.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Element).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(object))
                        continue;
                    if (field.GetValue(page) is Element value && !names.ContainsKey(value))
                        names[value] = field.Name;
                }
            }
        }

        void AddScopeNames(Element element)
        {
            if (nameScopeValues != null && NameScope.GetNameScope(element) is NameScope scope
                && nameScopeValues.GetValue(scope) is Dictionary<object, string> values)
            {
                foreach (var pair in values)
                {
                    if (!names.ContainsKey(pair.Key))
                        names[pair.Key] = pair.Value;
                }
            }
        }

        public string NameOf(object element)
        {
            return element != null && names.TryGetValue(element, out string name) ? name : null;
        }

        public void AddToolbarItem(ToolbarItem item)
        {
            string text = !string.IsNullOrEmpty(item.Text) ? item.Text : ImageText(item.IconImageSource);
            Items.Add(new ScreenItem { Element = item, Kind = "toolbar", Name = NameOf(item), Text = text });
        }

        public void Walk(Element element)
        {
            Walk(element, null);
        }

        /// <summary>item: the list item being walked, or null.</summary>
        void Walk(Element element, ScreenItem item)
        {
            if (element == null)
                return;
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            AddScopeNames(element);

            switch (element)
            {
                case ListView list:
                    Add(list, "list", "", item);
                    WalkListView(list, item);
                    return;
                case ItemsView items:
                    Add(items, items is CarouselView ? "carousel" : "list", "", item);
                    WalkItemsView(items, item);
                    return;
                case WebView web:
                    Add(web, "web", host.WebText(web), item);
                    return;
            }

            string kind = null, text = null;
            switch (element)
            {
                case Label label:
                    kind = "label";
                    text = LabelText(label);
                    break;
                case Entry entry:
                    kind = "entry";
                    text = InputText(entry, entry.IsPassword);
                    break;
                case Editor editor:
                    kind = "editor";
                    text = InputText(editor, false);
                    break;
                case SearchBar search:
                    kind = "search";
                    text = InputText(search, false);
                    break;
                case Button button:
                    kind = "button";
                    text = "[" + (string.IsNullOrEmpty(button.Text) ? ImageText(button.ImageSource) : button.Text) + "]" + Disabled(button);
                    break;
                case ImageButton imageButton:
                    kind = "button";
                    text = "[" + ImageText(imageButton.Source) + "]" + Disabled(imageButton);
                    break;
                case Picker picker:
                    kind = "picker";
                    // Android's closed picker shows only the selected item, or the Title as a hint
                    // when none is chosen. The title prefix and the indexed list of every choice
                    // appear only on this text screen.
                    text = (string.IsNullOrEmpty(picker.Title) ? "" : picker.Title + ": ")
                        + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)")
                        + "  {" + string.Join(", ", picker.Items.Select((s, i) => i + ": " + s)) + "}";
                    break;
                case DatePicker date:
                    kind = "date";
                    // Always yyyy-MM-dd here; the picker's Format is ignored, whereas Android
                    // shows the date in that format (default "d") for the current culture.
                    text = date.Date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + Disabled(date);
                    break;
                case Switch toggle:
                    kind = "switch";
                    text = toggle.IsToggled ? "on" : "off";
                    break;
                case CheckBox check:
                    kind = "checkbox";
                    text = check.IsChecked ? "checked" : "unchecked";
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        kind = "busy";
                        text = "(working)";
                    }
                    break;
                case Image image:
                    kind = "image";
                    text = ImageText(image.Source);
                    break;
                default:
                    if (element.GetType().Name == "ZXingScannerView")
                    {
                        kind = "camera";
                        text = "(scanner)";
                    }
                    break;
            }
            if (kind != null && (text != "" || NameOf(element) != null))
                Add(element, kind, text, item);

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, item);
        }

        void Add(object element, string kind, string text, ScreenItem item)
        {
            string name = NameOf(element);
            var entry = new ScreenItem { Element = element, Kind = kind, Name = name, Text = text };
            if (item != null)
            {
                entry.List = item.List;
                entry.Index = item.Index;
                entry.ItemRoot = item.ItemRoot;
                if (!string.IsNullOrEmpty(text) && kind != "list")
                    item.Text = item.Text.Length == 0 ? text : item.Text + " | " + text;
            }
            else
                entry.Line = kind + (name != null ? " " + name : "") + ":" + (text.Length > 0 ? " " + text : "");
            Items.Add(entry);
        }

        void WalkListView(ListView list, ScreenItem outer)
        {
            var cells = list.TemplatedItems;
            // A grouped list gets its own line with no rows, and a ListView's Header and Footer
            // are never drawn, while Android draws groups, group headers and the list's header and
            // footer.
            if (list.IsGroupingEnabled || cells == null)
                return;
            for (int i = 0; i < cells.Count; i++)
            {
                Cell cell = cells[i];
                var entry = NewItem(list, i, cell, outer);
                AddScopeNames(cell);
                switch (cell)
                {
                    case TextCell text:
                        entry.Text = string.Join(" | ", new[] { text.Text, text.Detail }.Where(s => !string.IsNullOrEmpty(s)));
                        break;
                    case SwitchCell toggle:
                        entry.Text = toggle.Text + " | " + (toggle.On ? "on" : "off");
                        break;
                    case EntryCell input:
                        entry.Text = input.Label + " | " + input.Text;
                        break;
                    case ViewCell view:
                        Walk(view.View, entry);
                        break;
                }
                FinishItem(entry, cell.BindingContext);
            }
        }

        void WalkItemsView(ItemsView view, ScreenItem outer)
        {
            // A CollectionView's Header and Footer are not drawn, and a grouped source lists its
            // group objects as rows rather than their items, unlike Android.
            var items = new List<object>();
            if (view.ItemsSource != null)
            {
                foreach (object o in view.ItemsSource)
                    items.Add(o);
            }
            if (items.Count == 0)
            {
                // Only a string or a View EmptyView is drawn; EmptyViewTemplate is never read,
                // although Xamarin.Forms applies it to other EmptyView values.
                object empty = view.EmptyView;
                if (empty is string s)
                    Items.Add(new ScreenItem { Element = view, Kind = "empty", Text = s, Line = "  (" + s + ")" });
                else if (empty is View emptyView)
                    Walk(emptyView, outer);
                return;
            }
            // A CarouselView lists every item as a row, while Android shows one page at a time;
            // the current item only gets the selected mark.
            var realized = host.Realize(view, items);
            for (int i = 0; i < items.Count; i++)
            {
                var entry = NewItem(view, i, realized[i], outer);
                if (realized[i] != null)
                    Walk(realized[i], entry);
                FinishItem(entry, items[i]);
            }
        }

        ScreenItem NewItem(object list, int index, Element root, ScreenItem outer)
        {
            var entry = new ScreenItem { Element = root, Kind = "item", List = list, Index = index, ItemRoot = root, Text = "" };
            Items.Add(entry);
            return entry;
        }

        void FinishItem(ScreenItem entry, object data)
        {
            if (entry.Text.Length == 0)
                entry.Text = data?.ToString() ?? "";
            string selected = IsSelected(entry.List, data) ? " (selected)" : "";
            entry.Line = "  [" + entry.Index + "] " + entry.Text + selected;
        }

        static bool IsSelected(object list, object data)
        {
            if (data == null)
                return false;
            switch (list)
            {
                case ListView l: return Equals(l.SelectedItem, data);
                case SelectableItemsView s: return Equals(s.SelectedItem, data) || (s.SelectedItems?.Contains(data) ?? false);
                case CarouselView c: return Equals(c.CurrentItem, data);
            }
            return false;
        }

        static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        static string InputText(InputView input, bool password)
        {
            string text = input.Text;
            string shown = string.IsNullOrEmpty(text)
                ? "(" + (input.Placeholder ?? "") + ")"
                : password ? new string('*', text.Length) : text;
            return shown + Disabled(input) + (input.IsReadOnly ? " (read-only)" : "");
        }

        public static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text ?? "";
        }

        public static string ImageText(ImageSource source)
        {
            switch (source)
            {
                case null: return "";
                case FileImageSource file: return file.File ?? "";
                case UriImageSource uri: return uri.Uri?.ToString() ?? "";
                case FontImageSource font: return font.Glyph ?? "";
                case StreamImageSource _: return "(picture)";
                default: return "(" + source.GetType().Name + ")";
            }
        }
    }
}
