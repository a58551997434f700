/*
 * A Xamarin.Forms grid cell that shows an image and a label, and sizes both from its measured area
 * and from percentages bound to the view model's CurrentValue. The constructor calls InitAsync,
 * which hooks the size-change handlers and binds the four bindable properties. Their change
 * callbacks, and the size handlers, recompute the image's requested size and the label's font
 * size. In player mode, when the binding context is a TextImageViewModel, the cell's PluginTags
 * decide whether the text follows the shift key state and whether the grammar service refills it
 * with a conjugated verb or noun. Dispose removes the same subscriptions, cancels any pending
 * debounce, removes the bindings and disposes the view model.
 */
using Autofac;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.TextImage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[Shared.Models.Description("it-IT", "Visualizza un immagine ed un testo all'interno della cella")]
	[Shared.Models.Description("us-US", "Shows an image and text inside the cell")]
	[EditorIControl(typeof(TextImageEditor), typeof(TextImageConf), typeof(TextImageViewModel), 1)]
	public partial class TextImage : Grid, IControl, IDisposable, IPlayerIControl
	{
		/// <summary>
		/// Hold the control size from the last event where either dimension grew. Both values are
		/// overwritten together, so an axis that shrank at that moment is stored lower too.
		/// </summary>
		private double _previousWidth;
		private double _previousHeight;
		/// <summary>
		/// Debounce source for growth events. Each growth event and Dispose cancel and dispose the
		/// previous one before it is replaced.
		/// </summary>
		private CancellationTokenSource _reloadCancellationTokenSource;

		// Dynamic Label Size Property
		public double MainLabelSize
		{
			get => (double)GetValue(MainLabelSizeProperty);
			set => SetValue(MainLabelSizeProperty, value);
		}
		/// <summary>
		/// Text size as a percentage. Each change reruns SetLabelFontSize, which clamps it to the
		/// range 2 to 100.
		/// </summary>
		public static readonly BindableProperty MainLabelSizeProperty =
			BindableProperty.Create("MainLabelSize", typeof(double), typeof(TextImage), 0.0, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
			{
				if (oldValue == newValue)
					return;

				if (bindable is TextImage control)
				{
					control.SetLabelFontSize();
				}
			});

		// Dynamic Label Text
		public string MainLabelText
		{
			get => (string)GetValue(MainLabelTextProperty);
			set => SetValue(MainLabelTextProperty, value);
		}
		/// <summary>
		/// Bound to CurrentValue.ContentText. It reruns font sizing because SetLabelFontSize does
		/// nothing while the text is blank, so the first non-blank text is what gets a size
		/// applied.
		/// </summary>
		public static readonly BindableProperty MainLabelTextProperty =
			BindableProperty.Create("MainLabelText", typeof(string), typeof(TextImage), string.Empty, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
			{
				if (oldValue == newValue)
					return;

				if (bindable is TextImage control)
				{
					control.SetLabelFontSize();
				}
			});

		// Dynamic Image Source
		public string MainImageSource
		{
			get => (string)GetValue(MainImageSourceProperty);
			set => SetValue(MainImageSourceProperty, value);
		}
		/// <summary>
		/// A new source reruns the image sizing, since SetImageFillingPercentage skips its work
		/// while the source is blank.
		/// </summary>
		public static readonly BindableProperty MainImageSourceProperty =
			BindableProperty.Create("MainImageSource", typeof(string), typeof(TextImage), string.Empty, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
			{
				TextImage control = (TextImage)bindable;
				if (oldValue == newValue)
					return;

				control.SetImageFillingPercentage();
			});

		// Dynamic Image Filling
		public double MainImageFilling
		{
			get => (double)GetValue(MainImageFillingProperty);
			set => SetValue(MainImageFillingProperty, value);
		}
		/// <summary>
		/// Percentage of ImageArea that the image may occupy on each axis.
		/// </summary>
		public static readonly BindableProperty MainImageFillingProperty =
			BindableProperty.Create("MainImageFilling", typeof(double), typeof(TextImage), 0.0, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
			{
				if (oldValue == newValue)
					return;

				TextImage control = (TextImage)bindable;
				control.SetImageFillingPercentage();
			});

		public string Binder { get; set; }
		public string Binder1 { get; set; }
		public string Binder2 { get; set; }
		public string Binder3 { get; set; }
		public string Binder4 { get; set; }

		public object ControlImage { get; set; }
		public object Context { get => BindingContext; set => BindingContext = value; }
		public object Value { get; set; }

		/// <summary>
		/// Explicit interface member that reads and writes the same base Grid BindingContext as
		/// Context.
		/// </summary>
		object IPlayerIControl.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

		public TextImage()
		{
			InitializeComponent();
			// InitAsync contains no await, so it runs to completion here. Its ManageDynamicPlugins
			// call only acts once BindingContext is a TextImageViewModel, which is why
			// OnBindingContextChanged calls it again.
			InitAsync();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Rewires plugin behaviour for each new context.
			ManageDynamicPlugins();
		}

		/// <summary>
		/// Works only in player mode with a PlayerService and a non-null Cell. The tags are tested
		/// in the order "-Letter_", "-DynamicVerb_", "-DynamicNoun_", and the first match wins.
		/// Each += is preceded by -=, so repeated context changes never stack duplicate handlers.
		/// </summary>
		private void ManageDynamicPlugins()
		{
			if (BindingContext is TextImageViewModel textImageVM)
			{
				Shared.Models.Cell cell = textImageVM.Current?.Cell;

				if (cell != null)
				{
					if (AppViewModel.App.IsPlayer && AppViewModel.App.PlayerService != null)
					{
						string pluginTags = cell.PluginTags;

						if (pluginTags?.Contains("-Letter_") == true)
						{
							// Applies the current shift state to the existing text at once, before
							// listening for later changes.
							SetCaseSensitiveText(AppViewModel.App.PlayerService.CurrentShiftKeyState);

							AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged -= PlayerService_CurrentShiftKeyStateChanged;
							AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged += PlayerService_CurrentShiftKeyStateChanged;
						}
						else if (pluginTags?.Contains("-DynamicVerb_") == true)
						{
							IGrammarServiceAAC grammarService = App.Container.Resolve<IGrammarServiceAAC>();

							grammarService.VerbalInputChanged -= GrammarService_VerbalInputChanged;
							grammarService.VerbalInputChanged += GrammarService_VerbalInputChanged;

							SetCaseSensitiveText(AppViewModel.App.PlayerService.CurrentShiftKeyState);

							AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged -= PlayerService_CurrentShiftKeyStateChanged;
							AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged += PlayerService_CurrentShiftKeyStateChanged;

							// Overwrites ContentText with the conjugated verb, cased by the shift
							// state, replacing the text just cased above.
							UpdateDynamicVerbs(textImageVM);
						}
						else if (pluginTags?.Contains("-DynamicNoun_") == true)
						{
							IGrammarServiceAAC grammarService = App.Container.Resolve<IGrammarServiceAAC>();

							grammarService.NounInputChanged -= GrammarService_NounInputChanged;
							grammarService.NounInputChanged += GrammarService_NounInputChanged;

							SetCaseSensitiveText(AppViewModel.App.PlayerService.CurrentShiftKeyState);

							AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged -= PlayerService_CurrentShiftKeyStateChanged;
							AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged += PlayerService_CurrentShiftKeyStateChanged;

							UpdateDynamicNouns(textImageVM);
						}
						else
						{
							// Null tags or tags without any marker detach every handler, so a
							// control whose context changes stops reacting to grammar and shift
							// events.
							IGrammarServiceAAC grammarService = App.Container.Resolve<IGrammarServiceAAC>();
							grammarService.VerbalInputChanged -= GrammarService_VerbalInputChanged;
							grammarService.NounInputChanged -= GrammarService_NounInputChanged;

							AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged -= PlayerService_CurrentShiftKeyStateChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads BindingContext again on each event, so the handler always acts on the current view
		/// model.
		/// </summary>
		private void GrammarService_VerbalInputChanged(object sender, EventArgs e)
		{
			if (BindingContext is TextImageViewModel textImageVM)
			{
				UpdateDynamicVerbs(textImageVM);
			}
		}

		private void GrammarService_NounInputChanged(object sender, EventArgs e)
		{
			if (BindingContext is TextImageViewModel textImageVM)
			{
				UpdateDynamicNouns(textImageVM);
			}
		}

		private void UpdateDynamicVerbs(TextImageViewModel textImageVM)
		{
			string pluginTags = textImageVM.Current?.Cell.PluginTags;

			if (pluginTags?.Contains("-DynamicVerb_") == true)
			{
				// The word runs from just after the first '_' in the whole tag string up to, but
				// not including, the last character. For example, "-DynamicVerb_runX" (length 17)
				// gives start 13, length 17-13-1=3, and so "run". An earlier underscore anywhere
				// in the tags would shift the start.
				int dynamicVerbStart = pluginTags.IndexOf('_') + 1;
				int dynamicVerbLength = pluginTags.Length - dynamicVerbStart - 1;

				string dynamicVerb = pluginTags.Substring(dynamicVerbStart, dynamicVerbLength);

				IGrammarServiceAAC grammarService = App.Container.Resolve<IGrammarServiceAAC>();

				string conjugatedVerb = grammarService.ConjugateVerb(dynamicVerb, false);

				string text = TransformTextByShiftStatus(conjugatedVerb, AppViewModel.App.PlayerService.CurrentShiftKeyState);

				// ContentText feeds MainLabelText through the binding, so the label and its font
				// size update from this.
				textImageVM.CurrentValue.ContentText = text;
				textImageVM.CurrentValue.Text = text;
			}
		}

		private void UpdateDynamicNouns(TextImageViewModel textImageVM)
		{
			string pluginTags = textImageVM.Current?.Cell.PluginTags;

			if (pluginTags?.Contains("-DynamicNoun_") == true)
			{
				// Same extraction as the verb case: it starts after the first '_' and drops the
				// final character.
				int dynamicNounStart = pluginTags.IndexOf('_') + 1;
				int dynamicNounLength = pluginTags.Length - dynamicNounStart - 1;

				string dynamicNoun = pluginTags.Substring(dynamicNounStart, dynamicNounLength);

				IGrammarServiceAAC grammarService = App.Container.Resolve<IGrammarServiceAAC>();

				string conjugatedNoun = grammarService.ConjugateNoun(dynamicNoun, false);

				string text = TransformTextByShiftStatus(conjugatedNoun, AppViewModel.App.PlayerService.CurrentShiftKeyState);

				textImageVM.CurrentValue.ContentText = text;
				textImageVM.CurrentValue.Text = text;
			}
		}

		// Event handler for when the ImageArea's size changes
		private void ImageArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The "Height"/"Width" names also match ImageArea's own property names. A value of -1
			// means Xamarin.Forms has not laid the element out yet.
			if (e.PropertyName == nameof(this.Height) || e.PropertyName == nameof(this.Width))
			{
				if (this.Height == -1 || this.Width == -1)
					return;

				if (this.ImageArea.Height == -1 || this.ImageArea.Width == -1)
					return;

				this.SetImageFillingPercentage();
			}
		}

		public void SetImageFillingPercentage()
		{
			if (MainImage == null || string.IsNullOrWhiteSpace(MainImageSource))
				return;

			if (this.ImageArea.Height == -1 || this.ImageArea.Width == -1)
				return;

			// Example: a 200x100 ImageArea with filling 50 gives a request of 100x50. A filling of
			// 0 gives 0x0, which hides the image below.
			double maxHeight = (this.ImageArea.Height * MainImageFilling) / 100;
			double maxWidth = (this.ImageArea.Width * MainImageFilling) / 100;

			// When either side is under one unit, the image is hidden rather than given a
			// near-zero request.
			if (maxHeight < 1 || maxWidth < 1)
			{
				MainImage.IsVisible = false;
				return;
			}

			// Abilito la visibilità
			MainImage.IsVisible = true;

			// Setta l'altezza e la larghezza, in questo modo l'immagine ignora completamente l'alto e il basso della cella
			MainImage.HeightRequest = maxHeight;
			MainImage.WidthRequest = maxWidth;
		}

		private void PlayerService_CurrentShiftKeyStateChanged(object sender, PropertyValueChangedEventArgs<PluginExecutionState> e)
		{
			SetCaseSensitiveText(e.NewValue);
		}

		/// <summary>
		/// Disabled lowercases, Blocked uppercases, and OneTime uppercases only the first character
		/// and leaves the rest as they are. So "hello" becomes "Hello", while "HELLO" stays
		/// "HELLO". Null or whitespace input is returned unchanged. ToLower and ToUpper use the
		/// current culture.
		/// </summary>
		public static string TransformTextByShiftStatus(string input, PluginExecutionState state)
		{
			if (string.IsNullOrWhiteSpace(input))
				return input;

			switch (state)
			{
				case PluginExecutionState.Disabled:
					// Ritorna tutto in minuscolo
					return input.ToLower();

				case PluginExecutionState.OneTime:
					// Ritorna con la prima lettera maiuscola
					return char.ToUpper(input[0]) + input.Substring(1);

				case PluginExecutionState.Blocked:
					// Ritorna tutto in maiuscolo
					return input.ToUpper();

				default:
					// Ritorna l'input così com'è, se lo stato non è previsto
					return input;
			}
		}


		private void SetCaseSensitiveText(PluginExecutionState currentShiftKeyState)
		{
			TextImageViewModel textImageVM = BindingContext as TextImageViewModel;

			if (textImageVM == null)
				return;

			// Transforms the text already shown, so the result depends on the previous state.
			// After Blocked, Disabled gives lowercase but OneTime leaves all capitals in place.
			string currentText = textImageVM.CurrentValue.ContentText;

			textImageVM.CurrentValue.ContentText = TransformTextByShiftStatus(currentText, currentShiftKeyState); 
		}

		/// <summary>
		/// Reruns font sizing once the control and ImageArea both have a layout size.
		/// </summary>
		private void TextArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(this.Height) || e.PropertyName == nameof(this.Width))
			{
				if (this.Height == -1 || this.Width == -1)
					return;

				if (this.ImageArea.Height == -1 || this.ImageArea.Width == -1)
					return;

				this.SetLabelFontSize();
			}
		}

		public void SetLabelFontSize()
		{
			if (MainLabel == null || string.IsNullOrWhiteSpace(MainLabelText))
				return;

			if (this.TextArea.Height == -1 || this.TextArea.Width == -1)
				return;

			// The clamp puts the percentage in the range 2 to 100.
			double checkedTextSize = CheckTextSizeInPercentage(MainLabelSize);

			if (checkedTextSize == -1)
				return;

			// Uses the whole control's Height and Width, not TextArea's. Example: a 250x300
			// control with size 50 gives min 250, /1.25 = 200, *50/100 = 100.
			double fontSize = (Math.Min(Height, Width) / 1.25 * checkedTextSize) / 100;

			if (fontSize < 1)
			{
				MainLabel.IsVisible = false;
				return;
			}

			// Abilito la visibilità
			MainLabel.IsVisible = true;

			MainLabel.FontSize = fontSize;
		}

		/// <summary>
		/// Values above 100 become 100. Values below 2, including zero and negatives, become 2.
		/// </summary>
		private double CheckTextSizeInPercentage(double textSize)
		{
			double checkedTextSize = -1;

			if (textSize > 100)
			{
				checkedTextSize = 100;
			}
			else if (textSize < 2)
			{
				checkedTextSize = 2;
			}
			else
			{
				checkedTextSize = textSize;
			}

			return checkedTextSize;
		}

		/// <summary>
		/// Runs on every Height or Width change and resizes the font immediately. Only growth
		/// starts the 100 ms debounce.
		/// </summary>
		private async void TextImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(this.Height) || e.PropertyName == nameof(this.Width))
			{
				if (this.Height == -1 || this.Width == -1)
					return;

				SetLabelFontSize();

				if (this.Width > _previousWidth || this.Height > _previousHeight)
				{
					_previousWidth = this.Width;
					_previousHeight = this.Height;

					// Cancella il token precedente se esiste
					_reloadCancellationTokenSource?.Cancel();
					// Cancelling before disposing makes an earlier invocation still awaiting its
					// delay end in TaskCanceledException and return. A newer growth event
					// therefore supersedes an older one.
					_reloadCancellationTokenSource?.Dispose();

					// Crea un nuovo token
					_reloadCancellationTokenSource = new CancellationTokenSource();
					var token = _reloadCancellationTokenSource.Token;

					try
					{
						// Debounce: aspetta 100ms prima di ricaricare
						await Task.Delay(100, token);
					}
					catch (System.Threading.Tasks.TaskCanceledException)
					{
						// Il reload è stato cancellato perché è arrivato un nuovo evento
						return;
					}
					catch (ObjectDisposedException)
					{
						// Il CancellationTokenSource è stato disposed
						return;
					}
					catch (Exception)
					{
						return;
					}

					// Se il token è stato cancellato durante il delay, non ricaricare
					if (token.IsCancellationRequested)
						return;
				}
			}
		}

		/// <summary>
		/// Explicit IControl member with an empty body.
		/// </summary>
		void IControl.Focus()
		{

		}

		/// <summary>
		/// Reverses the subscriptions made by InitAsync and ManageDynamicPlugins. Removing a
		/// handler that was never attached has no effect on an event, so every grammar handler is
		/// removed regardless of the tags. The shift handler is removed under the same player-mode
		/// condition used when adding it.
		/// </summary>
		public void Dispose()
		{
			this.PropertyChanged -= TextImage_PropertyChanged;
			this.ImageArea.PropertyChanged -= ImageArea_PropertyChanged;
			this.TextArea.PropertyChanged -= TextArea_PropertyChanged;

			App.Container.Resolve<IGrammarServiceAAC>().VerbalInputChanged -= GrammarService_VerbalInputChanged;
			App.Container.Resolve<IGrammarServiceAAC>().NounInputChanged -= GrammarService_NounInputChanged;
			
			_reloadCancellationTokenSource?.Cancel();
			_reloadCancellationTokenSource?.Dispose();
			_reloadCancellationTokenSource = null;

			if (AppViewModel.App.IsPlayer && AppViewModel.App.PlayerService != null)
			{
				AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged -= PlayerService_CurrentShiftKeyStateChanged;
			}

			// Removing the bindings stops view-model updates from reaching the callbacks after
			// disposal.
			RemoveBinding(MainImageSourceProperty);
			RemoveBinding(MainImageFillingProperty);
			RemoveBinding(MainLabelTextProperty);
			RemoveBinding(MainLabelSizeProperty);

			// The control disposes its view model, so that view model must not still be in use by
			// another live control.
			TextImageViewModel viewModel = BindingContext as TextImageViewModel;

			if (viewModel != null)
			{
				viewModel.Dispose();
				viewModel = null;
			}
		}

		public object GetClassInstance()
		{
			// Returns whatever Xamarin.Forms DependencyService yields for TextImage, not
			// necessarily this instance.
			return DependencyService.Get<TextImage>();
		}


		/// <summary>
		/// Called once by the constructor. A second call would attach the three PropertyChanged
		/// handlers again, because they are added without first being removed.
		/// </summary>
		[DebuggerStepThrough]
		public async Task InitAsync()
		{
			ManageDynamicPlugins();

			this.PropertyChanged += TextImage_PropertyChanged;
			this.ImageArea.PropertyChanged += ImageArea_PropertyChanged;
			this.TextArea.PropertyChanged += TextArea_PropertyChanged;

			// Il fontsize dipende in questo caso dall'altezza della cella
			this.SetBinding(TextImage.MainImageSourceProperty, new Binding("CurrentValue.SourceImagePath"));
			this.SetBinding(TextImage.MainImageFillingProperty, new Binding("CurrentValue.ImageFilling"));
			this.SetBinding(TextImage.MainLabelTextProperty, new Binding("CurrentValue.ContentText"));
			this.SetBinding(TextImage.MainLabelSizeProperty, new Binding("CurrentValue.TextSize"));
		}
	}
}
