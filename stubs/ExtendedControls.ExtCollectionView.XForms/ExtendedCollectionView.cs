// Stand-in for ExtendedControls.ExtCollectionView.XForms: ExtendedCollectionView lays out one templated view per item in a scrolling stack; a tap selects an item, drawn with the selected-item template; an item dragged over the others and dropped on one raises the drag events (the drop column is the index of the item dropped on).
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ExtendedControls.ExtCollectionView.XForms.EventArgs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DropEventArgs = ExtendedControls.ExtCollectionView.XForms.EventArgs.DropEventArgs;

namespace ExtendedControls.ExtCollectionView.XForms.EventArgs
{
    public class SelectedItemsChangedEventArgs : System.EventArgs
    {
        public SelectedItemsChangedEventArgs(object previousElement, object currentElement)
        {
            PreviousElement = previousElement;
            CurrentElement = currentElement;
        }

        public object PreviousElement { get; }
        public object CurrentElement { get; }
    }

    public class DragStartedEventArgs : System.EventArgs
    {
        public object DraggedItem { get; set; }
    }

    public class IntersectionEventArgs : System.EventArgs
    {
        public object IntersectingWith { get; set; }
    }

    public class DropEventArgs : System.EventArgs
    {
        public int DropColumn { get; set; }
    }
}

namespace ExtendedControls.ExtCollectionView.XForms.Control
{
    public static class VisualConstants
    {
        public static class Fonts { }
    }

    public class ExtendedCollectionView : ScrollView
    {
        public enum OrientationModeEnum { Vertical, Horizontal }

        static BindableProperty Create<T>(string name, T value = default, BindingMode mode = BindingMode.OneWay) =>
            BindableProperty.Create(name, typeof(T), typeof(ExtendedCollectionView), value, mode, propertyChanged: (b, o, n) => ((ExtendedCollectionView)b).OnChanged(name, o, n));

        public static readonly BindableProperty ItemsSourceProperty = Create<IEnumerable<object>>(nameof(ItemsSource));
        public static readonly BindableProperty SelectedItemProperty = Create<object>(nameof(SelectedItem), mode: BindingMode.TwoWay);
        public static readonly BindableProperty ItemTemplateProperty = Create<DataTemplate>(nameof(ItemTemplate));
        public static readonly BindableProperty SelectedItemTemplateProperty = Create<DataTemplate>(nameof(SelectedItemTemplate));
        public static readonly BindableProperty ItemsSizeProperty = Create<double>(nameof(ItemsSize), -1d);
        public static readonly BindableProperty ItemsSpacingProperty = Create<double>(nameof(ItemsSpacing));
        public static readonly BindableProperty OrientationModeProperty = Create<OrientationModeEnum>(nameof(OrientationMode));

        public IEnumerable<object> ItemsSource { get => (IEnumerable<object>)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }
        public double ItemsSize { get => (double)GetValue(ItemsSizeProperty); set => SetValue(ItemsSizeProperty, value); }
        public double ItemsSpacing { get => (double)GetValue(ItemsSpacingProperty); set => SetValue(ItemsSpacingProperty, value); }
        public OrientationModeEnum OrientationMode { get => (OrientationModeEnum)GetValue(OrientationModeProperty); set => SetValue(OrientationModeProperty, value); }

        public event System.EventHandler<SelectedItemsChangedEventArgs> SelectionChanged;
        public event System.EventHandler<DragStartedEventArgs> ItemDragStarted;
        public event System.EventHandler<IntersectionEventArgs> ItemIntersecting;
        public event System.EventHandler<DropEventArgs> ItemDropped;

        readonly StackLayout stack = new StackLayout();

        public ExtendedCollectionView()
        {
            Content = stack;
        }

        void OnChanged(string name, object oldValue, object newValue)
        {
            if (name == nameof(ItemsSource))
            {
                if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
                if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            }
            if (name == nameof(SelectedItem))
                SelectionChanged?.Invoke(this, new SelectedItemsChangedEventArgs(oldValue, newValue));
            Orientation = OrientationMode == OrientationModeEnum.Horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;
            stack.Orientation = OrientationMode == OrientationModeEnum.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
            stack.Spacing = ItemsSpacing;
            Refresh();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        void Refresh()
        {
            stack.Children.Clear();
            int column = 0;
            foreach (var item in ItemsSource ?? Enumerable.Empty<object>())
            {
                int index = column++;
                var template = Equals(item, SelectedItem) && SelectedItemTemplate != null ? SelectedItemTemplate : ItemTemplate;
                var content = template?.SelectDataTemplate(item, this).CreateContent();
                var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                if (stack.Orientation == StackOrientation.Horizontal) view.WidthRequest = ItemsSize;
                else view.HeightRequest = ItemsSize;
                view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedItem = item) });
                var drag = new DragGestureRecognizer();
                drag.DragStarting += (s, e) => ItemDragStarted?.Invoke(this, new DragStartedEventArgs { DraggedItem = item });
                var drop = new DropGestureRecognizer();
                drop.DragOver += (s, e) => ItemIntersecting?.Invoke(this, new IntersectionEventArgs { IntersectingWith = item });
                drop.Drop += (s, e) =>
                {
                    e.Handled = true;
                    ItemDropped?.Invoke(this, new DropEventArgs { DropColumn = index });
                };
                view.GestureRecognizers.Add(drag);
                view.GestureRecognizers.Add(drop);
                stack.Children.Add(view);
            }
        }
    }
}

namespace ExtendedControls.ExtCollectionView.XForms.Events { internal static class Namespace { } }
namespace ExtendedControls.ExtCollectionView.XForms.Template { internal static class Namespace { } }
