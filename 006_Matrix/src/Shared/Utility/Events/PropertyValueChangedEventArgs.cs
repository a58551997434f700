/*
 * Event arguments holding a property's old and new value, each set once in the constructor; the
 * non-generic class fixes the type to object for handlers that do not know it.
 */
using System;

namespace Matrix.Shared.Utility.Events
{
    public class PropertyValueChangedEventArgs : PropertyValueChangedEventArgs<object>
	{
        public PropertyValueChangedEventArgs(object oldValue, object newValue) :
            base(oldValue,newValue)
        {
        }
	}

	public class PropertyValueChangedEventArgs<T> : EventArgs
    {
        public readonly T OldValue;
        public readonly T NewValue;

        public PropertyValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
