/*
 * Holds the observable settings for a shortcut plugin and the key types it uses.
 * ShortcutConfiguration keeps a selected action, a list of actions and a command text. Each of
 * these raises a change notification through ConfigBase when it is assigned a different value.
 * KeyAction adds an action and a key value to SingleKeyAction and raises its own PropertyChanged
 * event. DKeySend groups a list of key actions with a text.
 */
using System;
using System.Collections.Generic;

using Matrix.Shared.Models;
using Matrix.Shared;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Matrix.Shared.Interfaces.Services;
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace Matrix.Shared.Plugins.Shortcut
{
    public class ShortcutConfiguration : ConfigBase
    {
        private SingleKeyAction _SelectedAction;
        private OCSource<SingleKeyAction> _ActionList;
        private string _TxtCommand;

        public SingleKeyAction SelectedAction
        {
            get
            {
                return _SelectedAction;
            }

            set
            {
                // The field is updated before the notification, so handlers that read
                // SelectedAction see the new value, and the previous one is passed along.
                var changed = _SelectedAction != value;
                var _oldValue = _SelectedAction;
                _SelectedAction = value;
                if (changed)
                    OnPropertyChanged(_oldValue);
            }
        }

        public OCSource<SingleKeyAction> ActionList
        {
            get
            {
                return _ActionList;
            }

            set
            {
                var changed = _ActionList != value;
                var _oldValue = _ActionList;
                _ActionList = value;
                if (changed)
                    OnPropertyChanged(_oldValue);
            }
        }

        public string TxtCommand
        {
            get
            {
                return _TxtCommand;
            }

            set
            {
                // String != compares contents, so assigning "abc" over "abc" raises no
                // notification.
                var changed = _TxtCommand != value;
                var _oldValue = _TxtCommand;
                _TxtCommand = value;
                if (changed)
                    OnPropertyChanged(_oldValue);
            }
        }

        public ShortcutConfiguration()
        {
            // The list is assigned through the property setter, so it starts non-null and a change
            // notification fires during construction.
            ActionList = new OCSource<SingleKeyAction>(null);
        }

       
    }

    public class KeyAction : SingleKeyAction, System.ComponentModel.INotifyPropertyChanged
    {
        private DKeyAction _Action;
        private VirtualKey _Val;


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;




        public DKeyAction Action
        {
            get
            {
                return _Action;
            }

            set
            {
                var changed = _Action != value;
                var _oldValue = _Action;
                _Action = value;
                if (changed)
                    OnPropertyChanged(_oldValue);
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the Action and
        /// Val setters report "Action" and "Val" without passing a string.
        /// </summary>
        void OnPropertyChanged(Object oldValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }


        public VirtualKey Val
        {
            get
            {
                return _Val;
            }

            set
            {
                var changed = _Val != value;
                var _oldValue = _Val;
                _Val = value;
                if (changed)
                    OnPropertyChanged(_oldValue);
            }
        }
    }

    public class DKeySend
    {
        public DKeySend()
        {
            // Keys starts as an empty list so callers can add actions without a null check; Text
            // stays null until it is set.
            Keys = new List<SingleKeyAction>();
        }
        public List<SingleKeyAction> Keys { get; set; }
        public string Text { get; set; }
    }


}
