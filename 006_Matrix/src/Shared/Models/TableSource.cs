/*
 * Observable collection of entities that subscribes to each item's PropertyChanged while the item
 * is in the list. It forwards every item change, plus an AddItem notice on insertion, to the
 * ItemPropertyChanged callback as the item and the property name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.ComponentModel.DataAnnotations.Schema;
using Matrix.Shared.Utility;
using System.Linq;

namespace Matrix.Shared.Models
{
    public class TableSource<T> : ObservableCollection<T>, IDisposable where T : EntityBase
    {

        public Action<T, string> ItemPropertyChanged { get; set; }

        public TableSource(IEnumerable<T> source = null)
        {
            if (source != null)
            {
                foreach (var item in source)
                {
                    this.Add(item);
                }
            }
        }

        /// <summary>
        /// Hides the base Add and calls base.InsertItem directly, skipping the InsertItem override.
        /// Calls made through the Collection&lt;T&gt; or ICollection&lt;T&gt; types reach the
        /// override instead, so each path subscribes the item once.
        /// </summary>
        public void Add(T item)
        {
            item.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
            base.InsertItem(Count, item);
            // Reports the insertion to ItemPropertyChanged with the property name AddItem.
            Item_PropertyChanged(item, new PropertyChangedEventArgs("AddItem"));
        }
        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
            base.RemoveItem(index);
        }
        public void Remove(T item)
        {
            item.PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
            base.Remove(item);
        }
        /// <summary>
        /// Removes items one by one from a copy through Remove, so each item is unsubscribed before
        /// it leaves the list.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (T item in this.ToList())
                this.Remove(item);
        }
        protected override void InsertItem(int index, T item)
        {
            item.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
            base.InsertItem(index, item);
            Item_PropertyChanged(item, new PropertyChangedEventArgs("AddItem"));
        }
        protected virtual void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke((T)sender, e.PropertyName);
        }

        public void Dispose()
        {
            // Clears the base list directly, bypassing the ClearItems override, so items are not
            // unsubscribed here. Dropping the callback afterwards stops any further forwarding.
            base.ClearItems();


            ItemPropertyChanged = null;
        }
    }
}
