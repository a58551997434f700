/*
 * View model for a contact editor plugin, built on VMPluginContent with an empty configuration
 * class. Init takes the ContactsHelper stored on the app's player service, creating one there
 * first if none exists, so view models initialised later reuse that same helper. Init then runs
 * base initialisation followed by the messaging subscription, and Dispose runs base disposal
 * before unsubscribing.
 */
using System;
using System.Linq.Expressions;
using Autofac;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.Contacts.ContactEditor
{
    using Shared.Models;
    using Matrix.Shared.Plugins;

    public class ContactEditorViewModel : VMPluginContent<ContactEditorConfiguration>
    {
        public ContactsHelper CurrentIControlHelper { get; set; }

        /// <summary>
        /// The query x =&gt; false matches no Content, no includes are given, and NoSetCurrent is
        /// true.
        /// </summary>
        public ContactEditorViewModel() : base(x => false, null, true)
        {
        }

        public ContactEditorViewModel(
            Expression<Func<Content, bool>> query = null,
            Includes<Content> Includes                 = null,
            bool NoSetCurrent                          = false) : base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent from an existing Content view model.
        /// </summary>
        public ContactEditorViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query,
            ViewModel.Includes,
            ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            if (AppViewModel.App.PlayerService.CurrentContactsHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentContactsHelper = new ContactsHelper();
            }

            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentContactsHelper;

            // The helper is assigned before base.Init runs, so it is already set during base
            // initialisation.
            base.Init();

            SubscribeToMessaging();
        }

        public void SubscribeToMessaging()
        {
        }

        public void UnsubscribeFromMessaging()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            UnsubscribeFromMessaging();
        }
    }
    public class ContactEditorConfiguration : ConfigBase
    {
        public ContactEditorConfiguration() {}
    }
}
