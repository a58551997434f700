/*
 * Sets up the shared list helper for SMS previews. The constructor gives the type name used for
 * list items. The messaging hooks pass each "ShowNextSmsMessages" string payload to the base
 * NextItems paging step. Subscribe and unsubscribe must stay paired so the handler is not left
 * registered.
 */
using Matrix.Shared.Plugins;
using System;
using Autofac;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Controls.IControls.Phone.Messages
{
    public class SmsHelper : IControlHelperBase
    {
        #region Class lifecycle methods
        public SmsHelper()
        {
            base.ListItemContentType = "Matrix.View.Controls.IControls.Phone.Messages.SmsPreview.SmsPreview";
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextSmsMessages", (s, m) => { base.NextItems(m); });
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextSmsMessages");
        }
        #endregion Class lifecycle methods
    }
}
