/*
 * Xamarin.Forms grid control that shows a word suggested by prediction, tied by its attribute to
 * its editor, configuration and view model types. The view model arrives as BindingContext, and
 * the player interface reads and writes that same property. Dispose releases the view model.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.PredictionCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza una parola inviato dal controllo di predizione")]
    [Description("us-US", "Shows a word suggested by prediction control")]

    [EditorIControl(typeof(PredictionCellEditor),
                       typeof(PredictionCellConf),
                         typeof(PredictionCellViewModel),
                         1)]
    public partial class PredictionCell : Grid, IControl, IDisposable, IPlayerIControl
    {
        public PredictionCell()
        {
            InitializeComponent();
            // Called without await; the task is already complete, so construction never waits.
            InitAsync();
        }

        public void Dispose()
        {
            // Only a PredictionCellViewModel context is disposed; a null or other context is left
            // alone.
            var Cell = BindingContext as PredictionCellViewModel;

            if (Cell != null)
            {
                Cell.Dispose();
                Cell = null;
            }
        }

        void IControl.Focus()
        {

        }

        public object GetClassInstance()
        {
            // Resolves an instance through DependencyService rather than returning this control.
            return DependencyService.Get<PredictionCell>();
        }

        public async Task InitAsync()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Forwards to the grid's own BindingContext, so both views share one value.
        /// </summary>
        object IPlayerIControl.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }
    }
}
