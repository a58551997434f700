/*
 * Content view model typed on DEmailConfiguration; its constructors and Init forward unchanged to
 * VMPluginContent.
 */
using System;
using System.Net.Sockets;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Email
{
    public class DEmailContentViewModel : VMPluginContent<DEmailConfiguration>
    {
        public DEmailContentViewModel() : base()
        {

        }
        public DEmailContentViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
              : base(query, Includes, NoSetCurrent)
        {

        }

        /// <summary>
        /// Calling only base.Init keeps initialization identical to VMPluginContent.
        /// </summary>
        public override void Init()
        {
            base.Init();
        }
    }
}
