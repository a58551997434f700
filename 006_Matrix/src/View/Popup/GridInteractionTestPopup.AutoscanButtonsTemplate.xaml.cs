/*
 * Builds the popup's autoscan controls: a template for a two-column grid holding play and stop
 * buttons styled through a page-then-application resource lookup, plus a method that removes the
 * popup from the popup navigation stack.
 */
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
	public partial class GridInteractionTestPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
	{
		public async Task CloseView()
		{
			await this.Navigation.RemovePopupPageAsync(this);
		}

		private DataTemplate CreateAutoscanButtonsTemplate()
		{
			// The factory runs each time the template is instantiated, so every use gets its own
			// grid and buttons.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					ColumnSpacing = 20d,
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				// The buttons inherit this context, so their command bindings resolve against the
				// UserDB object of AppViewModel.App.
				grid.SetBinding(BindableObject.BindingContextProperty, new Binding("UserDB", source: AppViewModel.App));

				var playButton = new ReactiveLayout();
				playButton.Style = (Style)FindResource("ReactiveRoundButtonMedium");
				playButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\PlayFull.png"));
				playButton.VerticalOptions = LayoutOptions.Start;
				playButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("RunAutoscanTimerCommand"));
				grid.Children.Add(playButton);

				var stopButton = new ReactiveLayout();
				stopButton.Style = (Style)FindResource("ReactiveRoundButtonMedium");
				stopButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Stop.png"));
				// Unboxing to Color throws if neither resource dictionary holds the key.
				stopButton.MouseOverFillingColor = (Color)FindResource("RedColor");
				stopButton.MouseOverBorderColor = (Color)FindResource("RedColor");
				stopButton.VerticalOptions = LayoutOptions.Start;
				// The play button stays in column 0 by default.
				Grid.SetColumn(stopButton, 1);
				stopButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("RunAutoscanTimerCommand"));
				grid.Children.Add(stopButton);

				return grid;
			});
		}

		private object FindResource(string key)
		{
			// Page-level entries win over application-level ones with the same key.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
