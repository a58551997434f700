/*
 * A Xamarin.Forms grid that serves as the player's document-editing control. The attribute
 * registers it with its editor, configuration and view model. The constructor runs InitAsync,
 * which sets up the grid and its input binding and hooks SizeChanged, and Dispose undoes each of
 * those steps. Context and the explicit IPlayerIControl.BindingContext both forward to the grid's
 * own BindingContext.
 */
using FFImageLoading.Forms;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Autofac;

namespace Matrix.View.Controls.IControls.DDocs
{
    [Matrix.Shared.Interfaces.EditorIControl(typeof(DDocsEditor), typeof(DDocsConfiguration), typeof(DDocsViewModel), 1)]
    [Shared.Models.Description("it-IT", "Crea un area di scrittura per la pubblicazione di documenti")]
    [Shared.Models.Description("us-US", "A documents editing area")]
    public class DDocs : Xamarin.Forms.Grid, Matrix.Shared.Interfaces.IControl, IDisposable, Matrix.Shared.Interfaces.IPlayerIControl
    {
        /// <summary>
        /// Two-way by default, so a bound source is updated when Text changes on the control.
        /// </summary>
        public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(DDocs), default(string), BindingMode.TwoWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public object Value { get; set; }

        public object ControlImage { get; set; }

        public object Context
        {
            get { return BindingContext; }
            set { BindingContext = value; }
        }

        private Shared.ViewModels.UserSettings _userSettings
        {
            get
            {
                // Resolved from the container on every read, so the latest user settings are
                // always used.
                return App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
            }
        }

        /// <summary>
        /// InitAsync contains no await, so it runs to completion synchronously inside the
        /// constructor.
        /// </summary>
        public DDocs() => InitAsync();

        private async void DDocs_SizeChangedAsync(object sender, EventArgs e)
        {
            // Only in Tracker interaction mode: half a second after each resize the pointer cursor
            // is set to null, which hides it.
            if (_userSettings.GridInteractionType == Shared.Enums.GridInteractionType.Tracker)
            {
                await Task.Delay(500);
                Windows.UI.Xaml.Window.Current.CoreWindow.PointerCursor = null;
            }
        }

        protected override void OnBindingContextChanged() { _ = BindingContext as DDocsViewModel; }
        void Shared.Interfaces.IControl.Focus() { }

        public void Dispose()
        {
            // Undoes InitAsync, and detaching SizeChanged stops the cursor handler from running
            // after disposal.
            RowDefinitions.Clear();
            RemoveBinding(InputTransparentProperty);
            this.SizeChanged -= DDocs_SizeChangedAsync;
        }

        public async Task InitAsync()
        {
            BackgroundColor = Color.FromHex("#1b2e40");
            // The first row sizes to its content; the second row defaults to star and takes the
            // remaining height.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(80, GridUnitType.Auto) });
            RowDefinitions.Add(new RowDefinition());
            // Lets the player view model switch this control's input handling on and off.
            SetBinding(InputTransparentProperty, new Binding("SpecialIControlsInputTransparent", source: Matrix.Shared.ViewModels.AppViewModel.App.PlayerVM));
            this.SizeChanged += DDocs_SizeChangedAsync;
        }

        object Shared.Interfaces.IPlayerIControl.BindingContext 
        { 
            get => BindingContext; 
            set => BindingContext = value; 
        }
    }

    public class TextData
    {
        public string TextToPush { get; set; }
        public string ActionOnText { get; set; }
    }
}
