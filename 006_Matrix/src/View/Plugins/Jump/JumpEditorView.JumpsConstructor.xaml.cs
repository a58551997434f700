/*
 * Sets up a popup page for editing a list of jumps, bound to a view model built from the same
 * context, jumps and jump type.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
using Matrix.Shared.Interfaces;
using Autofac;
using Rg.Plugins.Popup.Extensions;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {

        public JumpEditorView(IContext context, List<Matrix.Shared.Entities.Jump> jumps, JumpType jumpType = JumpType.Web)
        {
            Context = context;

            InitializeComponent();

            this.BindingContext = new JumpEditorViewModel(context, jumps, jumpType);

        }

        /// <summary>
        /// Exposes RootLayout rather than the page itself, so callers get the inner layout.
        /// </summary>
        public Xamarin.Forms.View GetView
        {
            get
            {
                return RootLayout;
            }
        }

    }
}
