/*
 * A Label that shows the clock and is registered, through its attributes, as an editable control
 * together with its editor, configuration and view model types. The time text comes from whatever
 * view model is set as the binding context. Dispose releases that view model only when it is a
 * DClockViewModel.
 */
using Matrix.Shared.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;

namespace Matrix.View.Controls.IControls.DClock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza l'orologio di sistema")]
    [Description("us-US", "Shows system clock")]
    [EditorIControl(typeof(DClockEditor), typeof(DClockConf), typeof(DClockViewModel), 1)]
    public partial class DClock : Label, IControl, IDisposable, IPlayerIControl
    {
        public DClock()
        {
            InitializeComponent();

            // The task is discarded, so the constructor returns without waiting for initialisation
            // to finish.
            _ = InitAsync();
        }

        public void Dispose()
        {
            // Any other kind of binding context is left undisposed.
            if (BindingContext is DClockViewModel VM)
            {
                VM.Dispose();
                VM = null;
            }
        }

        public void Focus()
        {
        }

        /// <summary>
        /// Routes the player-facing property to the Label's own BindingContext, so players and XAML
        /// bindings share one context.
        /// </summary>
        object IPlayerIControl.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

        public async Task InitAsync()
        {
        }
    }
}
