/*
 * Lays out DCheckBox items in a StackLayout and keeps its children in step with a bindable
 * ObservableCollection, both when the whole collection is replaced and when it changes in place.
 * Each added item gets a tap gesture whose command runs ManageGroup with that item. ManageGroup
 * records the item as CurrentChecked, unchecks the other checked items and re-enables them.
 * IsFullyUncheckable decides whether the tapped item is also disabled.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Specialized;


namespace Matrix.View.Controls
{
    public class RadioButtonsGroup : StackLayout
    {
        /// <summary>
        /// The change callback passes the old and new collections to OnItemsReplaced, so rebinding
        /// the property moves the change subscription and the layout children from one collection
        /// to the other.
        /// </summary>
        public static readonly BindableProperty RadioButtonsGroupItemsProperty =
            BindableProperty.Create("RadioButtonsGroupItems", typeof(ObservableCollection<DCheckBox>), typeof(RadioButtonsGroup), propertyChanged: (bindable, value, newValue) =>
            {
                ((RadioButtonsGroup)bindable).OnItemsReplaced((ObservableCollection<DCheckBox>)value, (ObservableCollection<DCheckBox>)newValue);
            }, defaultBindingMode: BindingMode.TwoWay);

        public ObservableCollection< DCheckBox> RadioButtonsGroupItems
        {
            get => (ObservableCollection<DCheckBox>)GetValue(RadioButtonsGroupItemsProperty); set => SetValue(RadioButtonsGroupItemsProperty, value);
        }

        public static readonly BindableProperty CurrentCheckedProperty
         = BindableProperty.Create("CurrentChecked", typeof(DCheckBox), typeof(RadioButtonsGroup), propertyChanged: (bindable, value, newValue) =>
         {

         }, defaultBindingMode: BindingMode.TwoWay);

        public DCheckBox CurrentChecked
        {
            get => (DCheckBox)GetValue(CurrentCheckedProperty); set => SetValue(CurrentCheckedProperty, value);
        }

        /// <summary>
        /// Defaults to false; in that state ManageGroup disables the checked current item and
        /// Item_Checked re-checks it.
        /// </summary>
        public static readonly BindableProperty IsFullyUncheckableProperty
          = BindableProperty.Create("IsFullyUncheckable", typeof(bool), typeof(RadioButtonsGroup), false, propertyChanged: (bindable, value, newValue) =>
          {

          }, defaultBindingMode: BindingMode.TwoWay);

        public bool IsFullyUncheckable
        {
            get => (bool)GetValue(IsFullyUncheckableProperty); 
            set => SetValue(IsFullyUncheckableProperty, value);
        }
        Command ManageGroupCommand { get; set; }

        public RadioButtonsGroup()
        {
            // Setting the property here already runs OnItemsReplaced, which subscribes to the new
            // collection; the -= before += keeps it to one subscription. ManageGroupCommand is
            // created afterwards, which works only because the new collection is empty, so no item
            // has been wired to a command yet.
            RadioButtonsGroupItems = RadioButtonsGroupItems ?? new ObservableCollection<DCheckBox>();
            RadioButtonsGroupItems.CollectionChanged -= RadioButtonsGroupItems_CollectionChanged;
            RadioButtonsGroupItems.CollectionChanged += RadioButtonsGroupItems_CollectionChanged;
            ManageGroupCommand = new Command((item) => { ManageGroup((DCheckBox)item); });
        }

        void OnItemsReplaced(ObservableCollection<DCheckBox> oldItems, ObservableCollection<DCheckBox> newItems)
        {
            if (oldItems != null)
            {
                oldItems.CollectionChanged -= RadioButtonsGroupItems_CollectionChanged;
                foreach (var old in oldItems)
                    Children.Remove(old);
            }
            if (newItems == null)
                return;
            // Removing before adding keeps the handler to a single subscription if it is already
            // attached to this collection.
            newItems.CollectionChanged -= RadioButtonsGroupItems_CollectionChanged;
            newItems.CollectionChanged += RadioButtonsGroupItems_CollectionChanged;
            // Items are appended in collection order, after any children the layout already holds.
            foreach (var added in newItems)
                AddItem(added, Children.Count);
        }

        /// <summary>
        /// Mirrors collection changes in the layout. Removed elements leave the layout; added
        /// elements are placed at their index and wired to the group command.
        /// </summary>
        void RadioButtonsGroupItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset, as raised by Clear, carries no item lists, so every layout child is removed
            // and the layout is rebuilt from the current collection.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                Children.Clear();
                foreach (var existing in RadioButtonsGroupItems)
                    AddItem(existing, Children.Count);
                return;
            }
            // Removal runs before insertion, so a Move or Replace takes out the old entry first
            // and then places the item at its new index.
            if (e.OldItems != null)
                foreach (DCheckBox old in e.OldItems)
                    Children.Remove(old);
            if (e.NewItems == null)
                return;
            // New items go to consecutive indexes starting at NewStartingIndex. For example,
            // adding two items at index 1 places them at 1 and 2. A negative index (-1 when
            // unknown) makes each one append.
            var index = e.NewStartingIndex;
            foreach (DCheckBox added in e.NewItems)
                AddItem(added, index < 0 ? -1 : index++);
        }

        void AddItem(DCheckBox item, int index)
        {
            // An index equal to Children.Count appends, and any out-of-range index also appends
            // instead of throwing.
            if (index >= 0 && index <= Children.Count)
                Children.Insert(index, item);
            else
                Children.Add(item);
            var tapGesture = new TapGestureRecognizer() { Command = ManageGroupCommand, CommandParameter = item };
            // The gesture carries the item as its parameter, so a tap runs ManageGroup for exactly
            // that item.
            item.SetGroupSelectionGesture(tapGesture);
            // When several added items are already checked, CurrentChecked ends up as the last one
            // added.
            if (item.IsChecked)
                CurrentChecked = item;
        }

        /// <summary>
        /// Makes the sender current and walks the collection in order, unchecking items with other
        /// Ids. With IsFullyUncheckable false, the walk re-checks the sender and stops there,
        /// leaving items after it untouched. With it true, neither branch matches the sender, so
        /// the walk continues and unchecks every other item.
        /// </summary>
        void Item_Checked(object sender, EventArgs e)
        {
            CurrentChecked = (DCheckBox)sender;

            foreach (var item in RadioButtonsGroupItems)
            {
                //non è possibile mettere l'altro al false, quindi quando si arriva a quello vero occorre rimetterlo a vero e uscire
                if ((item).Id == CurrentChecked.Id && !IsFullyUncheckable)
                {       
                    item.IsChecked = true;
                    break;
                }
                else if ((item).Id != CurrentChecked.Id)
                {
                    item.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Items are matched by Id, not by reference, and IsChecked is never set to true here. The
        /// tapped item is disabled only if it is checked, enabled and IsFullyUncheckable is false.
        /// Example: with A checked and disabled, tapping a checked B disables B, unchecks A and
        /// enables A again.
        /// </summary>
        public void ManageGroup(DCheckBox item)
        {
            CurrentChecked = item;
            foreach (var cb in RadioButtonsGroupItems)
            {
                if ((cb).Id == CurrentChecked.Id && cb.IsChecked && cb.IsEnabled && !IsFullyUncheckable)
                {
                    cb.IsEnabled = false;
                }
                else if ((cb).Id != CurrentChecked.Id && cb.IsChecked)
                {
                    cb.IsChecked = false;
                    cb.IsEnabled = true;
                }
            }
            
        }
    }

}
