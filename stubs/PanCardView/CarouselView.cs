// Stand-in for the PanCardView library's CarouselView as this app's XAML uses it: it shows the
// selected item of ItemsSource through ItemTemplate as its Content, keeps SelectedIndex and
// SelectedItem in step (both bind two-way), moves to the next item every SlideShowDuration
// milliseconds, and holds child views such as the indicators in Children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Any change of items, template, index or selected item rebuilds Content from the template for
    /// the one selected item, with no swipe gesture or animation; the real PanCardView control pans
    /// between cards. An index outside the items falls back to 0. The slide-show timer starts only
    /// when the duration becomes positive. It stops at the next tick after the duration drops to 0
    /// or below.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class CarouselView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView), null,
                propertyChanged: (b, o, n) => ((CarouselView)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView), null,
                propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelected());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselView)b).ShowSelected());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselView)b).OnSelectedItemChanged(n));

        public static readonly BindableProperty SlideShowDurationProperty =
            BindableProperty.Create(nameof(SlideShowDuration), typeof(int), typeof(CarouselView), 0,
                propertyChanged: (b, o, n) => ((CarouselView)b).StartSlideShow());

        bool slideShowRunning;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>Milliseconds between slides; 0 shows no slide show.</summary>
        public int SlideShowDuration
        {
            get => (int)GetValue(SlideShowDurationProperty);
            set => SetValue(SlideShowDurationProperty, value);
        }

        public IList<View> Children { get; } = new List<View>();

        List<object> Items()
        {
            var items = new List<object>();
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                    items.Add(item);
            }
            return items;
        }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += OnItemsChanged;
            ShowSelected();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowSelected();
        }

        void OnSelectedItemChanged(object item)
        {
            int index = Items().IndexOf(item);
            if (index >= 0)
                SelectedIndex = index;
            else
                ShowSelected();
        }

        void ShowSelected()
        {
            var items = Items();
            if (items.Count == 0)
            {
                SelectedItem = null;
                Content = null;
                return;
            }
            if (SelectedIndex < 0 || SelectedIndex >= items.Count)
            {
                // Setting the index comes back here with a valid one.
                SelectedIndex = 0;
                return;
            }

            object item = items[SelectedIndex];
            SelectedItem = item;
            View view = null;
            if (ItemTemplate != null)
            {
                view = ItemTemplate.CreateContent() as View;
                if (view != null)
                    view.BindingContext = item;
            }
            Content = view;
        }

        void StartSlideShow()
        {
            if (slideShowRunning || SlideShowDuration <= 0)
                return;
            slideShowRunning = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(SlideShowDuration), () =>
            {
                if (SlideShowDuration <= 0)
                {
                    slideShowRunning = false;
                    return false;
                }
                int count = Items().Count;
                if (count > 1)
                    SelectedIndex = (SelectedIndex + 1) % count;
                return true;
            });
        }
    }
}
