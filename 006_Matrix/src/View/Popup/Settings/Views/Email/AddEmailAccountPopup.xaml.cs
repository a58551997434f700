/*
 * A popup page whose three tap handlers each call AddEailSettings on the current user settings
 * with one provider (Google, Outlook or Other) and keep the returned EMailSettings. Every handler
 * does nothing when there are no current user settings.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using Microsoft.Data.Sqlite;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Enums;
using Matrix.View.Controls;
using Matrix.Shared.Interfaces.Services;

namespace Matrix.View.Popup.Settings.Views.Email
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEmailAccountPopup : PopupPage
    {
        /// <summary>
        /// Resolved from App.Container on every access, so each handler reads the settings current
        /// at tap time.
        /// </summary>
        UserSettings userSettings => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;

        /// <summary>
        /// Holds the result of the latest tap; a later tap on any provider replaces it.
        /// </summary>
        private EMailSettings _mailsettings { get; set; }


        public AddEmailAccountPopup()
        {
            InitializeComponent();
        }

        private void GoogleReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // With no current settings the tap is ignored and _mailsettings keeps its previous
            // value.
            if (userSettings == null)
            {
                return;
            }

            _mailsettings = userSettings.AddEailSettings(MailProviderEnum.Google);
        }

        private void OutlookReactiveLayout_Tapped(object sender, EventArgs e)
        {
            if (userSettings == null)
            {
                return;
            }

            _mailsettings = userSettings.AddEailSettings(MailProviderEnum.Outlook);
        }

        private void OtherReactiveLayout_Tapped(object sender, EventArgs e)
        {
            if (userSettings == null)
            {
                return;
            }

            _mailsettings = userSettings.AddEailSettings(MailProviderEnum.Other);
        }

    }
}
