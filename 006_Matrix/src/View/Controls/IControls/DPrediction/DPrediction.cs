/*
 * Provides a text-writing control built on a Xamarin.Forms Grid, whose appearance and prediction
 * settings are exposed as bindable properties: language, editor text colour and size, and the
 * number of suggested words. The constructor loads the compiled XAML and then, unless a binding
 * already exists, binds Language to "CurrentValue.SelectedLanguage" on whatever object is the
 * binding context. Each change of Language runs a callback that maps the language name to a
 * Language value from the IPredictionEngine found through DependencyService, and stores it in
 * SelectedLanguage. CurrentText raises a property-change notification on every assignment so that
 * bindings can follow it. Dispose removes the Language binding and disposes the binding context
 * when it is a DPredictionViewModel.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using System;
using System.Threading.Tasks;using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.DPrediction
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Crea un area di scrittura che suggerisce le parole in base al testo immesso")]
    [Description("us-US", "Show a writing area that suggest words based on inputed text")]
	[EditorIControl(typeof(DPredictionEditor), typeof(PredictionConf), typeof(DPredictionViewModel), 1)]
	public partial class DPrediction : Grid, IControl, IDisposable, IPlayerIControl
    {

        /// <summary>
        /// Backing store for CurrentText; assign through the property, or no change notification is
        /// raised.
        /// </summary>
        private string _currentText;

        /// <summary>
        /// Written only by the Language change callback, and only for the six names it handles; a
        /// null Language or any other name leaves the previous value in place.
        /// </summary>
        public Shared.Enums.Language SelectedLanguage { get; set; }

        /// <summary>
        /// Resolved from App.Container on every read and never cached, so it reflects the state
        /// service's current settings at the moment of access.
        /// </summary>
        public Shared.ViewModels.UserSettings UserSettings => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;

        //Reference to the editor's binders
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }

        //Control's arguments
        public Object Value { get; set; }

        public Object ControlImage { get; set; }
        /// <summary>
        /// Routes to BindingContext, so setting Context also changes the source that the
        /// "CurrentValue.SelectedLanguage" binding reads from.
        /// </summary>
        public Object Context { get => BindingContext; set => BindingContext = value; }

        //Control's properties
        public static readonly BindableProperty LanguageProperty = BindableProperty.Create("Language",
                                                                                           typeof(Languages),
                                                                                           typeof(DPrediction),
                                                                                           null,
                                                                                           BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                                                                                           {
                                                                                               // A null newValue casts to null, and the
                                                                                               // null-conditional below turns it into a null switch
                                                                                               // value, which falls to the default branch.
                                                                                               var language = (Languages)newValue;
                                                                                               // The property is registered on DPrediction, so the
                                                                                               // bindable passed here is this control.
                                                                                               var conf = bindable as DPrediction;
                                                                                               // For example, a LanguageName of "English" leads to
                                                                                               // GetLanguage("English"), while a name such as
                                                                                               // "Português" matches no case and changes nothing.
                                                                                               switch (language?.LanguageName)
                                                                                               {
                                                                                                   case "Italiano":
                                                                                                       // The engine is looked up through DependencyService
                                                                                                       // on each change, not held in a field.
                                                                                                       conf.SelectedLanguage = DependencyService.Get<IPredictionEngine>().GetLanguage("Italiano");
                                                                                                       break;
                                                                                                   case "English":
                                                                                                       conf.SelectedLanguage = DependencyService.Get<IPredictionEngine>().GetLanguage("English");
                                                                                                       break;
                                                                                                   case "Deutsch":
                                                                                                       conf.SelectedLanguage = DependencyService.Get<IPredictionEngine>().GetLanguage("Deutsch");
                                                                                                       break;
                                                                                                   case "Français":
                                                                                                       conf.SelectedLanguage = DependencyService.Get<IPredictionEngine>().GetLanguage("Français");
                                                                                                       break;
                                                                                                   case "Español":
                                                                                                       conf.SelectedLanguage = DependencyService.Get<IPredictionEngine>().GetLanguage("Español");
                                                                                                       break;
                                                                                                   case "Русский":
                                                                                                       conf.SelectedLanguage = DependencyService.Get<IPredictionEngine>().GetLanguage("Русский");
                                                                                                       break;
                                                                                                   default:
                                                                                                       break;
                                                                                               }
                                                                                           });

        /// <summary>
        /// Default colour until a binding or setter supplies one; the change callback is empty, so
        /// any visible effect depends on what is bound to this property.
        /// </summary>
        public static readonly BindableProperty EditorTextColorProperty = BindableProperty.Create("EditorTextColor",
                                                                                                   typeof(Color),
                                                                                                   typeof(DPrediction),
                                                                                                   Color.FromHex("D8010000"),
                                                                                                   BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                                                                                                   {
                                                                                                   });

        /// <summary>
        /// Default font size of 16.0; as with the colour, the empty callback means only bindings
        /// make use of a new value.
        /// </summary>
        public static readonly BindableProperty EditorTextSizeProperty = BindableProperty.Create("EditorTextSize",
                                                                                                 typeof(Double),
                                                                                                 typeof(DPrediction),
                                                                                                 16.0,
                                                                                                 BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                                                                                                 {
                                                                                                 });

        /// <summary>
        /// Its default mode is TwoWay, so a binding without an explicit mode writes changes back to
        /// its source; the default count is 1.
        /// </summary>
        public static readonly BindableProperty SuggestedWordsNumberProperty = BindableProperty.Create("SuggestedWords",
                                                                                                   typeof(Int32),
                                                                                                   typeof(DPrediction),
                                                                                                   1,
                                                                                                   BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
                                                                                                   {
                                                                                                   });


        public Languages Language
        {
            // Goes through GetValue/SetValue so that bindings and the change callback on
            // LanguageProperty take effect.
            get => (Languages)GetValue(LanguageProperty);
            set => SetValue(LanguageProperty, value);
        }

        public Color EditorTextColor
        {
            get => (Color)GetValue(EditorTextColorProperty);
            set => SetValue(EditorTextColorProperty, value);
        }

        public Double EditorTextSize
        {
            get => (Double)GetValue(EditorTextSizeProperty);
            set => SetValue(EditorTextSizeProperty, value);
        }

        public Int32 SuggestedWordsNumber
        {
            get => (Int32)GetValue(SuggestedWordsNumberProperty);
            set => SetValue(SuggestedWordsNumberProperty, value);
        }

		/// <summary>
		/// A plain auto-property: assigning it raises no change notification.
		/// </summary>
		public int CursorIndex { get; set; }

        public String CurrentText 
        {
            get
            {
                return _currentText;
            }
            set
            {
                _currentText = value;
                // The string must match the property name exactly, or bindings to CurrentText are
                // not refreshed.
                OnPropertyChanged("CurrentText");
            }
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the Grid's own BindingContext, so
        /// both views share one context.
        /// </summary>
        object IPlayerIControl.BindingContext
        { 
            get => BindingContext;
            set => BindingContext = value; 
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        public DPrediction()
		{
			// Loads the compiled XAML first; InitAsync contains no await, so it runs to completion
			// here and the Language binding exists before the constructor returns.
			InitializeComponent();
			InitAsync();
		}

        public void Dispose()
        {
            // Detaching the binding stops later context changes from invoking the Language
            // callback.
            this.RemoveBinding(LanguageProperty);

			// Only a context of type DPredictionViewModel is disposed; any other context is left
			// untouched.
			var viewModel = BindingContext as DPredictionViewModel;
			viewModel?.Dispose();
			viewModel = null;
        }

		/// <summary>
		/// This control does not act on focus requests made through IControl.
		/// </summary>
		void IControl.Focus()
		{

		}

		public async Task InitAsync()
        {
			// Binds only when no binding is present, so a binding set earlier by XAML or by a
			// caller is kept.
			if (this.GetBinding(LanguageProperty) == null)
			{
				// The path is resolved against the binding context, which therefore needs a
				// CurrentValue member exposing SelectedLanguage.
				this.SetBinding(LanguageProperty, "CurrentValue.SelectedLanguage");
			}
		}
	}
}
