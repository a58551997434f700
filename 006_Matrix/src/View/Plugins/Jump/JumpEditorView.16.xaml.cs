using Matrix.Shared.Interfaces;
using Matrix.ViewModel.Plugins.DataGrids;
using Matrix.ViewModel.Plugins.HardSuits;
using Rg.Plugins.Popup.Extensions;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Syncfusion.XForms.ComboBox;
using Matrix.ViewModel.Plugins.Jump;
using Matrix.View.Generic;
using Matrix.Shared;
using ExtendedControls;
using Matrix.Shared.Models;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpEditorView : PopupPage, IView
    {
        /// <summary>
        /// Modal popup editor for jump plugin entries.
        /// </summary>
        public JumpEditorView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates cv_List; assigning earlier would
            // store null. Each new editor replaces the list any earlier instance registered.
            Settings.List = cv_List;
        }
    }
}
