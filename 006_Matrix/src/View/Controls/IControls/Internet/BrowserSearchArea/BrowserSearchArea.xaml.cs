/*
 * A XAML-backed control that exposes its root grid and reads its text aloud when the text changes.
 * The constructor builds the XAML tree, then copies the generated _mainGrid into MainGrid. Dispose
 * drops the background colour binding and disposes the BindingContext when that is a
 * BrowserSearchAreaViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Utility;
using Matrix.Shared.Models;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.Internet.BrowserSearchArea
{
    /// <summary>
    /// Visualizza un banco testo da utilizzare in accoppiata con il Browser
    /// </summary>
    [Shared.Models.Description("it-IT", "Visualizza un banco testo da utilizzare in accoppiata con il Browser")]
    [Shared.Models.Description("us-US", "Shows a text bank to be used in conjunction with the browser")]
    [EditorIControl(
        typeof(BrowserSearchAreaConfiguration),
        typeof(BrowserSearchAreaViewModel),
        null, 1)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserSearchArea : IControlBase, IPlayerIControl
    {
        #region PROPERTIES

        private string currentText;

        public string CurrentText
        {
            get => currentText;
            set
            {
                // Equal values return early, so AutoTTS speaks only on a real change; setting the
                // same text twice reads it once.
                if (currentText == value)
                    return;

                currentText = value;

                AutoTTS.AutoSpeak(value);
            }
        }

        public Grid MainGrid { get; private set; }

        /// <summary>
        /// Forwards to the bindable BindingContext, so callers going through IPlayerIControl reach
        /// the same context the XAML bindings use.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        #endregion

        #region CONSTRUCTORS

        public BrowserSearchArea()
        {
            InitializeComponent();

            // InitAsync contains no await, so it finishes synchronously and MainGrid is set before
            // the constructor returns; it must follow InitializeComponent, which creates
            // _mainGrid.
            InitAsync();
        }

        #endregion

        #region METHODS

        #region public

        public override void Dispose()
        {
            RemoveBinding(BackgroundColorProperty);

            BrowserSearchAreaViewModel VM = BindingContext as BrowserSearchAreaViewModel;
            if (VM != null)
            {
                VM.Dispose();
                VM = null;
            }
        }

        public async Task InitAsync()
        {
            MainGrid = _mainGrid;
        }

        #endregion

        #endregion
    }
}
