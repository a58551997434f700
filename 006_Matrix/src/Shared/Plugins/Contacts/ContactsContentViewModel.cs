/*
 * Content view model typed on ContactsConfiguration that adds no behavior; both constructors
 * forward to VMPluginContent.
 */
using System;
using System.Net.Sockets;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Contacts
{
    public class ContactsContentViewModel : VMPluginContent<ContactsConfiguration>
    {
        public ContactsContentViewModel() : base()
        {

        }
        /// <summary>
        /// The optional Content filter, includes and NoSetCurrent flag default to null or false and
        /// go straight to the base.
        /// </summary>
        public ContactsContentViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
              : base(query, Includes, NoSetCurrent)
        {

        }
    }
}
