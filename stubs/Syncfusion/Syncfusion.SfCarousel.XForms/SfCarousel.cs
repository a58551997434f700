// Stand-in for Syncfusion SfCarousel (Syncfusion.SfCarousel.XForms): holds its items and selected index, and reports a changed selection.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public int SelectedIndex { get; internal set; }
    }

    public class SfCarousel : ContentView
    {
        /// <summary>
        /// ItemsSource and ItemWidth are only stored, and nothing is drawn. Syncfusion's SfCarousel
        /// lays out a view for each item at that width.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel));
        public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth), typeof(int), typeof(SfCarousel), 150);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfCarousel), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfCarousel)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs { SelectedIndex = (int)n }));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int ItemWidth { get => (int)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    }
}
