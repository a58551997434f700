/*
 * Sample list view model that fills an observable collection with ten fixed items. It implements
 * INotifyPropertyChanged itself instead of using the shared base.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Matrix.Shared.ViewModels
{
    public class TestViewModel : INotifyPropertyChanged
    {
        #region FIELDS
        ObservableCollection<MyItem> _items;
        #endregion

        #region PROPERTIES
        public ObservableCollection<MyItem> Items
        {
            get { return _items; }
            set
            {
                // Notifies only on a new collection reference; CallerMemberName supplies "Items"
                // as the property name.
                if (_items == value) { return; }
                _items = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region METHODS
        public TestViewModel()
        {
            // Always true in a fresh instance, so the collection is created here and the setter
            // raises one notification.
            if (Items == null)
            {
                Items = new ObservableCollection<MyItem>();
            }

            // Adding to the collection raises CollectionChanged, not PropertyChanged. The ten
            // headers repeat: Uno twice, Due three times and Tre five times.
            Items.Add(new MyItem() { ItemHeader = "Uno" });
            Items.Add(new MyItem() { ItemHeader = "Due" });
            Items.Add(new MyItem() { ItemHeader = "Due" });
            Items.Add(new MyItem() { ItemHeader = "Tre" });
            Items.Add(new MyItem() { ItemHeader = "Tre" });
            Items.Add(new MyItem() { ItemHeader = "Due" });
            Items.Add(new MyItem() { ItemHeader = "Tre" });
            Items.Add(new MyItem() { ItemHeader = "Tre" });
            Items.Add(new MyItem() { ItemHeader = "Uno" });
            Items.Add(new MyItem() { ItemHeader = "Tre" });

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    /// <summary>
    /// Plain holder with one header string and no change notification.
    /// </summary>
    public class MyItem
    {
        public string ItemHeader { get; set; }
    }
}
