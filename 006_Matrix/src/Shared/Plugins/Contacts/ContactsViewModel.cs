/*
 * Configuration view model typed on ContactsConfiguration that adds no behavior of its own; the
 * constructor only passes the navigation and configuration services on to VMPluginConfiguration.
 */
using Matrix.Shared.ViewModels;
using System.Net.Sockets;
using MimeKit;
using System.IO.Compression;
using System.Net.Security;
using Xamarin.Forms;
using Matrix.Shared.Models;
using Matrix.Shared.Enums;
using System.Runtime.InteropServices.ComTypes;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using System.Net.Mail;

namespace Matrix.Shared.Plugins.Contacts
{
    public class ContactsViewModel : VMPluginConfiguration<ContactsConfiguration>
    {
        public ContactsViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService)
        {

        }
       
    }
}
