using Matrix.Shared.Plugins;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Matrix.Shared.Plugins
{

    /// <summary>
    /// OCSource 
    /// A custom ObservableCollection of items that notify property changes.
    /// This OCSource forwards the property changes of its items.
    /// When an item raises a change, the OC.ErrorChanged or OC.ItemPropertyChanged functions are called.
    /// </summary>
    public class OCSource<T> : ObservableCollection<T>, IDisposable
    	where T : INotifyPropertyChanged
    {
    	/// <summary>
    	/// Event when an class contained inside the OCsource is changed.
    	/// String parameter is the 'PropertyChanged' variable.
    	/// </summary>
    	public System.Action<T, string> ItemPropertyChanged { get; set; }

    	/// <summary>
    	/// Event when an class contained inside the OCsource is changed.
    	/// String parameter is is the 'ErrorsChanged' variable.
    	/// </summary>
    	public System.Action<T, string> ErrorChanged { get; set; }

    	/// <summary>
    	/// Constructor which takes IEnumerable of T as parameter.
    	/// This allows to feed it to the OCSource.
    	/// </summary>
    	/// <param name="source"></param>
    	public OCSource(IEnumerable<T> source = null)
    	{
    		if (source != null)
    		{
    			foreach (T element in source)
    			{
    				Add(element);
    			}
    		}
    	}

    	/// <summary>
    	/// Procedure to add Objects of type T which inherit from 'INotifyPropertyChanged'.
    	/// Subscribes to the item's property changes and notifies listeners of the addition.
    	/// </summary>
    	/// <param name="item"></param>
    	public new void Add(T item)
    	{
    		// Removing first makes re-adding an item already in the list keep a single
    		// subscription, because removing a handler that is not attached does nothing.
    		item.PropertyChanged -= Item_PropertyChanged; // Delete to make sure we dont double up the same event.

    		item.PropertyChanged += Item_PropertyChanged; // Adds on every PropertyChanged event the 'Item_PropertyChanged' function.

    		base.Add(item); // Adds Item to the base OCSource.

    		// Be sure to call our validation routines when a new verb is added, bit of a hack but means we can do some end-to-end view binding
    		Item_PropertyChanged(item, new PropertyChangedEventArgs("AddItem"));
    		// The handlers are called directly with "AddItem" so listeners run their checks at
    		// once, even though no property of the item changed.
    		Item_ErrorsChanged(item, new System.ComponentModel.DataErrorsChangedEventArgs("AddItem"));
    	}

    	protected override void RemoveItem(int index)
    	{
    		// The handler is detached before the base removal while the item can still be read at
    		// this index.
    		this[index].PropertyChanged -= Item_PropertyChanged;

    		base.RemoveItem(index);
    	}

    	/// <summary>
    	/// Procedure to remove Oobjects of type T from the OCSource.
    	/// Will delete the property changed events of the item parameter.
    	/// </summary>
    	/// <param name="item"> Contains the Object to remove </param>
    	public new void Remove(T item)
    	{

    		item.PropertyChanged -= Item_PropertyChanged;

    		base.Remove(item);

    		// Be sure to call our validation routines when a verb is removed, bit of a hack but means we can do some end-to-end view binding
    		Item_PropertyChanged(item, new PropertyChangedEventArgs("RemoveItem"));
    		// The item is already out of the list and unsubscribed here, but listeners still get
    		// one "RemoveItem" call for it so they can re-run their checks.
    		Item_ErrorsChanged(item, new System.ComponentModel.DataErrorsChangedEventArgs("RemoveItem"));
    	}

    	protected override void ClearItems()
    	{
    		// A copy is taken because each Remove changes the collection being walked; every item
    		// is unsubscribed and reported with "RemoveItem" one at a time.
    		foreach (T element in Enumerable.ToList(this))
    			this.Remove(element);
    	}

    	/// <summary>
    	/// Procedure to insert Objects of type T into the OCSource.
    	/// Subscribes to the property changed events of the item.
    	/// </summary>
    	/// <param name="index">contains the position</param>
    	/// <param name="item">contains the Object </param>
    	protected override void InsertItem(int index, T item)
    	{
    		// Insert also receives plain Add calls made through the base type or the Collection
    		// interface, so it needs the same single-subscription rule.
    		item.PropertyChanged -= Item_PropertyChanged; // First of all we want to delete any encountered property chanhed events.
    		item.PropertyChanged += Item_PropertyChanged; // Adds on every PropertyChanged event the 'Item_PropertyChanged' function.

    		base.InsertItem(index, item); // base insert prozess.
    	}

    	/// <summary>
    	/// Procedure for handle 'ErrorChanged' events of type T(for sender) and any type (for e).
    	/// This will call the ErrorChanged action
    	/// </summary>
    	/// <param name="sender">T Object</param>
    	/// <param name="e">Any type Object</param>
    	protected virtual void Item_ErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
    	{
    		if (this.ErrorChanged != null)
    		{
    			// The cast assumes the sender is a T; an event raised by anything else throws
    			// here.
    			this.ErrorChanged((T)sender, e.PropertyName);
    		}
    	}

    	/// <summary>
    	/// Procedure for handle 'PropertyChanged' events of type any(for sender) and any type (for e).
    	/// WIll call the ItemPropertyChanged action
    	/// </summary>
    	/// <param name="sender">Any kind of Object</param>
    	/// <param name="e">Any type Object</param>
    	protected virtual void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    	{
    		if (this.ItemPropertyChanged != null)
    		{
    			this.ItemPropertyChanged((T)sender, e.PropertyName);
    		}

    	}

    	/// <summary>
    	/// This always returns false; no item is inspected.
    	/// </summary>
    	public bool HasErrors()
    	{
    		bool hasErrors = false;

    		return hasErrors;
    	}

    	/// <summary>
    	/// Cleans variables
    	/// </summary>
    	public void Dispose()
    	{
    		// The base clear is used so that no per-item "RemoveItem" calls reach listeners during
    		// disposal; item subscriptions stay attached.
    		base.ClearItems();

    		ItemPropertyChanged = null;
    		ErrorChanged = null;

    	}
    }
}
