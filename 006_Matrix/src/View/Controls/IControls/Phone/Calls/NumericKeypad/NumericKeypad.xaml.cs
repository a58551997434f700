/*
 * Hosts the numeric keypad layout built from its XAML and exposes it through the IControl and
 * IPlayerIControl interfaces. When the control is bound to a NumericKeypadViewModel, that view
 * model holds the keypad state and handles input. Release goes through Dispose, which hands
 * cleanup to that view model.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad
{
    [Description("it-IT", "Visualizza l'anteprima di una chiamata del registro del telefono.")]
    [Description("us-US", "Shows a phone call preview in the register.")]
    [EditorIControl(typeof(NumericKeypadConfiguration), typeof(NumericKeypadViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericKeypad : ContentView, IControl, IPlayerIControl
	{
        #region Object bindings...
        public string Binder { get; set; } = null;
        public string Binder1 { get; set; } = null;
        public string Binder2 { get; set; } = null;
        public string Binder3 { get; set; } = null;
        public string Binder4 { get; set; } = null;
        #endregion Object bindings...

        public object Value { get; set; }
        public object ControlImage { get; set; }
        public object Context { get; set; }

        public NumericKeypad ()
		{
			InitializeComponent ();
            InitAsync();
        }

        /// <summary>
        /// To call before release...
        /// </summary>
        public void Dispose()
        {
            // The as-cast gives null for a missing or different binding context, and then nothing
            // is released. Otherwise the view model drops its message subscriptions and its
            // contact-change handler.
            var vm = BindingContext as NumericKeypadViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }
        }

        void IControl.Focus()
        {
        }

        public async System.Threading.Tasks.Task InitAsync()
        {
        }

        /// <summary>
        /// Forwards to the ContentView binding context, so setting it through IPlayerIControl
        /// rebinds the XAML and decides what Dispose releases.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get { return base.BindingContext; }
            set { base.BindingContext = value; }
        }
    }
}
