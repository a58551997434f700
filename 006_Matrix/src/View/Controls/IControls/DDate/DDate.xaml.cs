/*
 * Label control that shows the system date. Its attributes name its editor, configuration and view
 * model types and give localized descriptions. The player reads and sets its binding context
 * through IPlayerIControl, and Dispose releases the view model held in that context.
 */
using Matrix.View.Controls.IControls.DDate;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DDate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Shared.Models.Description("it-IT", "Visualizza la data di sistema")]
    [Shared.Models.Description("us-US", "Shows system date")]
    [Shared.Interfaces.EditorIControl(typeof(DDateEditor), typeof(DDateConf), typeof(DDateViewModel))]
    public partial class DDate : Label, IControl, IPlayerIControl
    {
        #region IPlayerIControl interface Implementation

        /// <summary>
        /// This explicit interface member forwards straight to the label's own BindingContext, so
        /// player code and XAML bindings share one context.
        /// </summary>
        object IPlayerIControl.BindingContext
        { get => BindingContext; set => BindingContext = value; }

        #endregion

        #region Constructor & Visual Components

        public DDate()
        {
            InitializeComponent();

            InitAsync();
        }

        #endregion

        #region Other DDate Coding goes here!

        public void Dispose()
        {
            // Only a DDateViewModel context is disposed; a null or other context is left as it is.
            if (BindingContext is DDateViewModel Vm)
            {
                Vm.Dispose();
                Vm = null;
            }
        }

        /// <summary>
        /// Left empty because this label never takes focus.
        /// </summary>
        public void Focus()
        {
            //  DO NOTHING as this label is not SELECTABLE
        }

        public async Task InitAsync()
        {
        }
        #endregion
    }
}
