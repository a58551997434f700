/*
 * Holds one on-screen accessibility button, pairing a display name with a key value, an action and
 * a span count. ButtonKeyValue, ActionValue and ItemsSpan raise PropertyChanged only when a new
 * value differs from the stored one, while ButtonName is a plain property that never notifies.
 */
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Bindable button model; a binding sees ButtonName only as it was when the binding read it.
    /// </summary>
    public class AccessibilityButton : INotifyPropertyChanged, IAccessibilityButton
    {
        public string ButtonName { get; set; }

        private string _buttonKeyValue;
        public string ButtonKeyValue
        {
            get
            {
                return _buttonKeyValue;
            }
            set
            {
                if (_buttonKeyValue != value)
                {
                    _buttonKeyValue = value;
                    OnPropertyChanged();
                }
            }
        }

        private AccessibilityButtonAction _actionValue;
        public AccessibilityButtonAction ActionValue
        {
            get
            {
                return _actionValue;
            }
            set
            {
                if (_actionValue != value)
                {
                    _actionValue = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A fresh button spans one item until ItemsSpan is set.
        /// </summary>
        private int _itemsSpan = 1;
        public int ItemsSpan
        {
            get
            {
                return _itemsSpan;
            }
            set
            {
                // Setting the same value again is ignored, so re-assigning a span from a loop
                // raises no extra notifications.
                if (_itemsSpan != value)
                {
                    _itemsSpan = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter reports itself
        /// without a string literal.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
