/*
 * Shows a vertical stack of BulletedListItem views taken from the Items collection. The stack sits
 * in a one-row, auto-height Grid that the constructor makes the base ContentView content.
 * Replacing Items moves the CollectionChanged subscription to the new collection and rebuilds the
 * stack. Adding to the collection appends to the stack, while changes that carry no new items
 * rebuild it from Items.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty("Items")]
    public class BulletedList : ContentView
    {
        private Grid _mainGrid {  get; set; }
        private StackLayout _mainStack {  get; set; }
        public ObservableCollection<BulletedListItem> Items
        {
            get { return (ObservableCollection<BulletedListItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
        /// <summary>
        /// Shadows ContentView.Content with a separate bindable property. The displayed tree is set
        /// through base.Content in the constructor, and this property's change handler only casts
        /// its target.
        /// </summary>
        public new Xamarin.Forms.View Content
        {
            get { return (Xamarin.Forms.View)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create
        (
            propertyName: "Items",
            returnType: typeof(ObservableCollection<BulletedListItem>),
            declaringType: typeof(BulletedList),
            defaultValue: default(ObservableCollection<BulletedListItem>),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var dataTable = (BulletedList)bindable;
                if (value is ObservableCollection<BulletedListItem> oldItems)
                {
                    oldItems.CollectionChanged -= dataTable.Items_CollectionChanged;
                }
                if (newValue is ObservableCollection<BulletedListItem> newItems)
                {
                    // Removing before adding keeps at most one handler on a collection, even if
                    // the same collection is assigned twice.
                    newItems.CollectionChanged -= dataTable.Items_CollectionChanged;
                    newItems.CollectionChanged += dataTable.Items_CollectionChanged;
                }
                // Runs on every replacement, including null, which leaves the stack empty.
                dataTable.RebuildItems();
            }
        );

        public static readonly new BindableProperty ContentProperty = BindableProperty.Create
        (
            propertyName: "Content",
            returnType: typeof(Xamarin.Forms.View),
            declaringType: typeof(BulletedList),
            defaultValue: default(Xamarin.Forms.View),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var dataTable = (BulletedList)bindable;
            }
        );

        public BulletedList()
        {
            // The stack must exist before Items is assigned below, because that assignment runs
            // RebuildItems, which clears _mainStack.
            _mainGrid = new Grid();
            _mainStack = new StackLayout();
            // Handlers are attached to whichever collection is assigned to Items.
            Items = new ObservableCollection<BulletedListItem>();
            Items.CollectionChanged -= Items_CollectionChanged;
            Items.CollectionChanged += Items_CollectionChanged;
            _mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _mainGrid.Children.Add(_mainStack, 0, 0);
            base.Content = _mainGrid;

        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets carry no new items, so the displayed list is rebuilt.
            if (e.NewItems == null || e.NewItems.Count == 0)
            {
                RebuildItems();
                return;
            }
            // For an add, the first entry of NewItems is appended to the end of the stack.
            _mainStack.Children.Add((Xamarin.Forms.View)e.NewItems[0]);
        }

        /// <summary>
        /// Clears the stack and re-adds every item in Items order; a null Items leaves it empty.
        /// </summary>
        private void RebuildItems()
        {
            _mainStack.Children.Clear();
            if (Items == null)
            {
                return;
            }
            foreach (var item in Items)
            {
                _mainStack.Children.Add(item);
            }
        }
       
    }
}
