/*
 * Horizontal layout control that holds two bindable values: a list of strings and one string. Both
 * bind two-way by default. The constructor makes sure the list is never left null. Replacing the
 * list with another list instance runs the Populate callback.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class KeySelector : StackLayout
    {
        #region Properties

        /// <summary>
        /// The callback fires only when a different list reference is assigned. Adding items to the
        /// current list doesn't trigger it.
        /// </summary>
        public static readonly BindableProperty KeysListProperty =
            BindableProperty.Create("KeysList", typeof(List<string>), typeof(KeySelector), default(List<string>), BindingMode.TwoWay,
                                    propertyChanged: Populate);

        public static readonly BindableProperty LastKeyProperty =
            BindableProperty.Create("LastKey", typeof(string), typeof(KeySelector), default(string), BindingMode.TwoWay);

        public string LastKey
        {
            get => (string)GetValue(LastKeyProperty);
            set => SetValue(LastKeyProperty, value);
        }

        public List<string> KeysList
        {
            get => (List<string>)GetValue(KeysListProperty);
            set => SetValue(KeysListProperty, value);
        }
        #endregion Properties
        #region Constructor
        /// <summary>
        /// The default is null, so this assignment always runs. It also triggers Populate once,
        /// with an empty list.
        /// </summary>
        public KeySelector()
        {
            if (this.KeysList == null)
            {
                this.KeysList = new List<string>();
            }
        }
        #endregion Constructor

        /// <summary>
        /// Runs after each new list is assigned, and reads the list now in effect on the control.
        /// </summary>
        private static void Populate(BindableObject bindable, object oldValue, object newValue)
        {
            var tempList = ((KeySelector)bindable).KeysList;
        }
    }
}
