/*
 * Base view model that adds push, popup and modal navigation commands to EntityBase, plus a
 * process-wide static event for reporting property changes of other entities. The command
 * properties stay null until InitStaticCommands or a subclass sets them. Each command hands its
 * parameter to a Pre* step or lambda that parses a "Target-Parent" string. That step then calls
 * NavigateAsync, ModalNavigate or PopupNavigate, which send a Commands value through
 * ExtensionCommand.Call. Subclasses override the virtual Can* and navigation methods to change the
 * flow.
 */
using Matrix.Shared.Models;
using System;
using System.Linq;
using Command = Matrix.Shared.ViewModels.Command;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Signature of the static event below: the entity, the property's old and new values, and its
    /// name.
    /// </summary>
    public delegate void ExternalItemPropertyChangeDelegate(EntityBase entity, object oldValue, object newValue, string propertyName);

    public class ViewModelBase : EntityBase
    {
        #region Command

        private Command _NavigationCommand;
        public Command NavigationCommand
        {
            get
            {
                return _NavigationCommand;
            }
            set
            {
                bool edited = (!Equals(this._NavigationCommand, value));
                Command oldValue = this._NavigationCommand;
                this._NavigationCommand = value;
                if (edited)
                {
                    this.OnPropertyChanged(oldValue);
                }
            }
        }
        private Command _PopupNavigationCommand;

        public Command PopupNavigationCommand
        {
            get
            {
                return _PopupNavigationCommand;
            }
            set
            {
                bool edited = (!Equals(this._PopupNavigationCommand, value));
                Command oldValue = this._PopupNavigationCommand;
                this._PopupNavigationCommand = value;
                if (edited)
                {
                    this.OnPropertyChanged(oldValue);
                }
            }
        }

        private Command _NavigationModalCommand;

        public Command NavigationModalCommand
        {
            get
            {
                return _NavigationModalCommand;
            }
            set
            {
                bool edited = (!Equals(this._NavigationModalCommand, value));
                Command oldValue = this._NavigationModalCommand;
                this._NavigationModalCommand = value;
                if (edited)
                {
                    this.OnPropertyChanged(oldValue);
                }
            }
        }
        #endregion
        /// <summary>
        /// Static, so one subscriber list is shared by every view model, and subscribers stay
        /// referenced until they are removed.
        /// </summary>
        private static event ExternalItemPropertyChangeDelegate externalItemsPropertyChanged;
        public static event ExternalItemPropertyChangeDelegate ExternalItemPropertyChanged
        {
            add
            {
                externalItemsPropertyChanged += value;
            }
            remove
            {
                externalItemsPropertyChanged -= value;
            }
        }

        public static void OnExternalItemPropertyChanged(EntityBase entity, object oldValue, object newValue, string propertyName)
        {
            externalItemsPropertyChanged?.Invoke(entity, oldValue, newValue, propertyName);
        }
        /// <summary>
        /// Matches by method name only: every subscribed delegate whose method has the same name as
        /// eh's is removed, whatever its target instance, and the result is true if at least one
        /// was removed. eh must expose a Method property, since it is read through dynamic.
        /// Removing inside the loop works because GetInvocationList returns a separate array.
        /// </summary>
        public static bool RemoveExternalItemPropertyChangedHandler(object eh)
        {
            var res = false;
            if (externalItemsPropertyChanged != null)
            {
                var m = ((dynamic)eh).Method.Name;
                foreach (var d in externalItemsPropertyChanged.GetInvocationList())
                {
                    if (m == d.Method.Name)
                    {
                        res = true;
                        externalItemsPropertyChanged -= d as ExternalItemPropertyChangeDelegate;
                    }

                }
            }

            return res;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void Init()
        {

        }
        /// <summary>
        /// Each command is created only when null, so a command a subclass assigned earlier is
        /// kept. Refresh then raises CanExecuteChanged so bound controls query the Can* methods
        /// again.
        /// </summary>
        public virtual void InitStaticCommands()
        {
            NavigationCommand = NavigationCommand == null ? new Command((key) =>
            {
                PreNavigation(key);
            }, (key) => CanNavigate(key)) : NavigationCommand;
            NavigationCommand.Refresh();

            PopupNavigationCommand = PopupNavigationCommand == null ? new Command((key) =>
            {
                // A string key is split like in PreNavigation, but a key with no parent gets an
                // empty one, as a popup's parent is passed to its constructor; otherwise an empty
                // key and parent are passed, and the real target is taken from the "all" argument.
                if (key is string)
                {
                    var parent = ((string)key).Split('-');
                    PopupNavigate(parent[0], parent.Length < 2 ? "" : parent[1], back: parent.Any(a => a.ToUpper() == "INDIETRO"), all: key);
                }
                else
                {
                    PopupNavigate("", "", null, false, key);
                }
            }, (key) => CanPopupNavigate(key)) : PopupNavigationCommand;
            PopupNavigationCommand.Refresh();

            NavigationModalCommand = NavigationModalCommand == null ? new Command((key) =>
            {
                PreNavigationModal(key);
            }, (key) => CanModalNavigate(key)) : NavigationModalCommand;
            NavigationModalCommand.Refresh();
        }

        /// <summary>
        /// A string key is split on '-': "Detail-List" navigates to Detail with parent List, and
        /// "Detail" alone uses the parent "FAKE". Any segment equal to INDIETRO in upper case makes
        /// it go back. Any other object is passed on as all. Exceptions are swallowed, so a failed
        /// navigation leaves the view unchanged.
        /// </summary>
        public virtual void PreNavigation(object key)
        {
            try
            {
                if (key is string)
                {
                    var parent = ((string)key).Split('-');
                    NavigateAsync(parent[0], parent.Length < 2 ? "FAKE" : parent[1],back: parent.Any(a => a.ToUpper() == "INDIETRO"),all: key);
                }
                else
                {
                    NavigateAsync("", "", null, false, key);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same parsing as PreNavigation, ending in ModalNavigate.
        /// </summary>
        public virtual void PreNavigationModal(object key)
        {
            try
            {
                if (key is string)
                {
                    var parent = ((string)key).Split('-');
                    ModalNavigate(parent[0], parent.Length < 2 ? "FAKE" : parent[1], back: parent.Any(a => a.ToUpper() == "INDIETRO"), all: key);
                }
                else
                {
                    ModalNavigate("", "", null, false, key);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Always true here; override to disable the navigation command for some keys.
        /// </summary>
        public virtual bool CanNavigate(object nothing)
        {
            return true;
        }
        public virtual bool CanModalNavigate(object nothing)
        {
            return true;
        }
        /// <summary>
        /// Going back pops the current view and ignores the returned view. A non-string all must be
        /// a NavigationInfo, whose own command, target, parent and context are sent. Otherwise a
        /// push is sent with key, parent and bindingContext, and any exception from it is
        /// swallowed.
        /// </summary>
        public virtual void NavigateAsync(string key, string parent, object bindingContext = null, bool back = false, object all = null)
        {
            if (back)
            {
                var pagina = (IView)ExtensionCommand.Call(Commands.NavigationPop, null);
                return;
            }
            if (all != null && !(all is string))
            {
                var info = all as NavigationInfo;
                ExtensionCommand.Call(info.Command, info.NavigationTarget, info.NavigationParent, info.Context);
            }
            else
            {
                try
                {
                    ExtensionCommand.Call(Commands.NavigationPush, key, parent, bindingContext);
                }
                catch { }
                
            }
        }
        /// <summary>
        /// Mirrors NavigateAsync, but pushes modally.
        /// </summary>
        public virtual void ModalNavigate(string key, string parent, object bindingContext = null, bool back = false, object all = null)
        {
            if (back)
            {
                var pagina = (IView)ExtensionCommand.Call(Commands.NavigationPop, null);
                return;
            }
            if (all != null && !(all is string))
            {
                var info = all as NavigationInfo;
                ExtensionCommand.Call(info.Command, info.NavigationTarget, info.NavigationParent, info.Context);
            }
            else
            {
                try
                {
                    ExtensionCommand.Call(Commands.NavigationPushModal, key, parent, bindingContext);
                }
                catch { }
                
            }
        }
        /// <summary>
        /// Unlike the other two, this ignores a non-NavigationInfo object. The push call has no
        /// try, so its exceptions reach whoever executed PopupNavigationCommand.
        /// </summary>
        public virtual void PopupNavigate(string key, string parent, object bindingContext = null, bool back = false, object all = null)
        {
            if (back)
            {
                var pagina = (IView)ExtensionCommand.Call(Commands.PopupNavigationPop, null);

                return;
            }
            if (all != null && !(all is string))
            {
                var info = all as NavigationInfo;
                if (info != null) ExtensionCommand.Call(info.Command, info?.NavigationTarget, info?.NavigationParent, info?.Context);
            }
            else
            {
                ExtensionCommand.Call(Commands.PopupNavigationPush, key, parent, bindingContext);
            }
        }

        public virtual bool CanPopupNavigate(object nothing)
        {
            return true;
        }

        /// <summary>
        /// Empty overridable hooks; no method in this class calls them.
        /// </summary>
        public virtual async void NavigationPop(string ViewName)
        {
        }
        public virtual async void NavigationPush(string ViewName)
        {
        }

        /// <summary>
        /// Empty hook, also not called in this class.
        /// </summary>
        public virtual void BeforeNavigationPop(string ViewName)
        {
        }

    }
}
