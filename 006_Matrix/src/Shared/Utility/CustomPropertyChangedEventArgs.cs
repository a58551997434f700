/*
 * Adds the property's old and new values to the standard change notification. Both are boxed as
 * object and fixed at construction.
 */
namespace  Matrix.Shared.Utility
{
    using System.ComponentModel;

    public class CustomPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public virtual object OldValue { get; }
        public virtual object NewValue { get; }

        public CustomPropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
        : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
