/*
 * Implements a tab control made of a header grid with one column per tab header and a body grid
 * where all tab bodies sit stacked in the same cell, with only the selected body visible and
 * enabled. Assigning TabItems subscribes to the collection, loads every item and shows the body at
 * SelectedIndex, and later additions are loaded through the collection-changed handler. Tapping a
 * header sets SelectedIndex, and the change callback raises SelectedIndexChanged and then calls
 * ShowTabBody. Bodies given directly are added when loaded, bodies from a template are created on
 * first selection, and both are cached by tab index in LoadedTabBodies.
 */
using Matrix.Shared.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    using View = Xamarin.Forms.View;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedView : ContentView
    {
        public static readonly BindableProperty TabItemsProperty = BindableProperty.Create(nameof(TabItems),
            typeof(ObservableCollection<NewTabItem>), typeof(TabbedView), defaultValue: null,
            propertyChanged: (bindable, value, newValue) =>
            {
                var control = bindable as TabbedView;
                control.OnTabItemsChanged(value as ObservableCollection<NewTabItem>, newValue as ObservableCollection<NewTabItem>);
            });

        public static readonly BindableProperty TabHeadersHeightProperty = BindableProperty.Create(nameof(TabHeadersHeight),
            typeof(double), typeof(TabbedView), defaultValue: 0d,
            propertyChanged: (bindable, value, newValue) =>
            {
                var control = bindable as TabbedView;
                // The callback runs only when a value is actually set, and then pushes it straight
                // to the header grid's HeightRequest.
                control.TabsHeadersGrid.HeightRequest = (double)newValue;
            });

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex),
            typeof(int), typeof(TabbedView), defaultValue: 0,
            propertyChanged: (bindable, value, newValue) =>
            {
                var control = bindable as TabbedView;

                // The previous index is recorded and the event raised before ShowTabBody, so
                // handlers run while the old body is still the visible one.
                control.OldIndex = (int)value;
                control.SelectedIndexChanged?.Invoke(control, new SelectedIndexEventArgs
                {
                    NewIndex = (int)newValue,
                    OldIndex = (int)value
                });

                control.ShowTabBody((int)newValue);
            });

        public delegate void SelectedIndexChangedDelegate(object sender, SelectedIndexEventArgs e);
        public event SelectedIndexChangedDelegate SelectedIndexChanged;

        public ObservableCollection<NewTabItem> TabItems
        {
            get { return (ObservableCollection<NewTabItem>)GetValue(TabItemsProperty); }
            set { SetValue(TabItemsProperty, value); }
        }

        public double TabHeadersHeight
        {
            get { return (double)GetValue(TabHeadersHeightProperty); }
            set { SetValue(TabHeadersHeightProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Scratch reference shared by loadTabItem, HeaderTapped and ShowTabBody; each overwrites
        /// it, so it holds whichever item was touched last.
        /// </summary>
        private NewTabItem CurrentItem { get; set; }
        private int OldIndex { get; set; }

        private Command HeaderTappedCommand { get; set; }

        /// <summary>
        /// Bodies already placed in TabsBodiesGrid, keyed by tab index; it stays null until the
        /// first body is added, which is why its users check for null or create it.
        /// </summary>
        private Dictionary<int, View> LoadedTabBodies { get; set; }


        public TabbedView()
        {
            InitializeComponent();

            // One command is shared by every header's tap recognizer, and the tapped item arrives
            // as the command parameter.
            HeaderTappedCommand = new Command((item) => HeaderTapped(item));
        }

        private void TabItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (TabItems != null && TabItems.Any())
            {
                // Whatever the change, only the last item is loaded: adding C to [A, B] loads C at
                // index 2 and puts its header in a new third column.
                var item = TabItems.LastOrDefault();
                loadTabItem(item);
            }
        }

        private void OnTabItemsChanged(ObservableCollection<NewTabItem> value, ObservableCollection<NewTabItem> newValue)
        {
            // Unsubscribing from the old collection stops its later changes from loading items
            // into this control.
            if (value != null) value.CollectionChanged -= TabItems_CollectionChanged;
            if (newValue != null) newValue.CollectionChanged += TabItems_CollectionChanged;

            if (newValue != null && newValue.Any())
            {
                foreach (var item in newValue)
                {
                    loadTabItem(item);
                }

                // Once all items are loaded, the body at the current SelectedIndex is shown, and
                // for a template tab this call is what creates its first body.
                ShowTabBody(SelectedIndex);
            }
        }

        private void loadTabItem(NewTabItem tabItem)
        {
            if (tabItem == null) return;

            CurrentItem = tabItem;
            // The header column and the body key both come from the item's position in TabItems,
            // not from the order in which items are loaded.
            var currentItemIndex = TabItems.IndexOf(CurrentItem);

            if (CurrentItem.TabHeader != null)
            {
                // Each header adds a star-width column and goes into the column matching its
                // index, so headers at indices 0, 1 and 2 fill three equal columns.
                TabsHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition());
                TabsHeadersGrid.Children.Add(CurrentItem.TabHeader, currentItemIndex, 0);
                CurrentItem.TabHeader.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = HeaderTappedCommand,
                    CommandParameter = CurrentItem,
                });
            }

            // A direct body is added once per index, and only when no template is set; a template
            // takes precedence and is handled lazily by ShowTabBody.
            if (CurrentItem.TabBodyTemplate == null && CurrentItem.TabBody != null && (LoadedTabBodies == null || LoadedTabBodies?.ContainsKey(currentItemIndex) == false))
            {
                LoadedTabBodies ??= new Dictionary<int, View>();

                // Every body shares cell (0,0), so they overlap and visibility alone decides which
                // one is seen.
                TabsBodiesGrid.Children.Add(CurrentItem.TabBody, 0, 0);
                // With SelectedIndex 0, loading items 0 and 1 leaves body 0 visible and body 1
                // hidden and disabled.
                if (currentItemIndex != SelectedIndex)
                {
                    CurrentItem.TabBody.IsTabStop = true;
                    CurrentItem.TabBody.IsEnabled = false;
                    CurrentItem.TabBody.IsVisible = false;
                }

                LoadedTabBodies.Add(currentItemIndex, CurrentItem.TabBody);
            }
        }

        private void HeaderTapped(object item)
        {
            CurrentItem = (NewTabItem)item;

            if (TabItems?.Any() == true)
            {
                // Setting SelectedIndex drives the switch through its property callback, so
                // tapping the already selected header changes nothing.
                if (SelectedIndex != TabItems.IndexOf(CurrentItem))
                    SelectedIndex = TabItems.IndexOf(CurrentItem);
            }
        }

        private void ShowTabBody(int tabIndex)
        {
            try
            {
                // ElementAt throws when the index is outside TabItems, and the empty catch
                // swallows it, leaving the visible body unchanged.
                CurrentItem = TabItems.ElementAt(tabIndex);

                if (CurrentItem.TabBodyTemplate != null)
                {
                    // On a dictionary, FirstOrDefault returns a default pair with a null Value
                    // when the key is missing, so a missing entry and a null map both lead to
                    // creating the body.
                    var loadedBody = LoadedTabBodies?.FirstOrDefault(element => element.Key == tabIndex).Value;
                    if (loadedBody == null)
                    {
                        // When the template's content is not a View, the result is null and no
                        // body is shown or hidden.
                        loadedBody = CurrentItem?.TabBodyTemplate?.CreateContent() as View;

                        if (loadedBody != null)
                        {
                            TabsBodiesGrid.Children.Add(loadedBody);
                            if ((LoadedTabBodies ?? (LoadedTabBodies = new Dictionary<int, View>())).ContainsKey(tabIndex) == false)
                            {
                                LoadedTabBodies.Add(tabIndex, loadedBody);
                            }
                        }
                    }

                    if (loadedBody != null)
                    {
                        // Every cached body is visited, including direct ones, so switching to a
                        // template tab hides all the others.
                        foreach (var keyValuePair in LoadedTabBodies)
                        {
                            var tabView = keyValuePair.Value;

                            if (tabView == loadedBody)
                            {
                                tabView.InputTransparent = false;
                                tabView.IsEnabled = true;
                                tabView.IsVisible = true;
                            }
                            else
                            {
                                tabView.IsTabStop = true;
                                tabView.IsEnabled = false;
                                tabView.IsVisible = false;
                            }
                        }
                    }
                }
                else if (CurrentItem.TabBody != null)
                {
                    // For a direct body, only views in the wrong state are touched: the selected
                    // one is shown if hidden, and the rest are hidden if visible.
                    foreach (var tabView in LoadedTabBodies.Values)
                    {
                        if (tabView == CurrentItem.TabBody && !tabView.IsVisible)
                        {
                            tabView.InputTransparent = false;
                            tabView.IsEnabled = true;
                            tabView.IsVisible = true;
                        }

                        if (tabView != CurrentItem.TabBody && tabView.IsVisible)
                        {
                            tabView.InputTransparent = true;
                            tabView.IsEnabled = false;
                            tabView.IsVisible = false;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Describes one tab: a header view plus either a ready body view or a DataTemplate that
    /// creates the body on first selection; when both are set, the template wins.
    /// </summary>
    public class NewTabItem : Element
    {
        public static readonly BindableProperty TabHeaderProperty = BindableProperty.Create(nameof(TabHeader), typeof(View), typeof(NewTabItem),
            propertyChanged: (bindable, value, newValue) =>
            {

            });

        public static readonly BindableProperty TabBodyProperty = BindableProperty.Create(nameof(TabBody), typeof(View), typeof(NewTabItem),
            propertyChanged: (bindable, value, newValue) =>
            {

            });

        public static readonly BindableProperty TabBodyTemplateProperty = BindableProperty.Create(nameof(TabBodyTemplate), typeof(DataTemplate), typeof(NewTabItem),
            propertyChanged: (bindable, value, newValue) =>
            {

            });

        public View TabHeader
        {
            get { return (View)GetValue(TabHeaderProperty); }
            set { SetValue(TabHeaderProperty, value); }
        }

        public View TabBody
        {
            get { return (View)GetValue(TabBodyProperty); }
            set { SetValue(TabBodyProperty, value); }
        }

        public DataTemplate TabBodyTemplate
        {
            get { return (DataTemplate)GetValue(TabBodyTemplateProperty); }
            set { SetValue(TabBodyTemplateProperty, value); }
        }
    }

    /// <summary>
    /// Carries the previous and new SelectedIndex to SelectedIndexChanged handlers.
    /// </summary>
    public class SelectedIndexEventArgs : System.EventArgs
    {
        public int NewIndex { get; set; }
        public int OldIndex { get; set; }
    }
}
