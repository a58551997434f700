/*
 * A popup page whose IView Context is its binding context; tapping its layout dismisses the popup.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridJumpQuestionPopup : PopupPage, IView
    {
		/// <summary>
		/// Reads and writes BindingContext directly, so assigning Context rebinds the XAML.
		/// </summary>
		public object Context { get => BindingContext; set => BindingContext = value; }

		public GridJumpQuestionPopup()
        {
            InitializeComponent();
		}
		async void ReactiveLayout_Tapped(object sender, EventArgs e)
		{
			// PopAllAsync closes every popup on the navigation stack, not only this one.
			await PopupNavigation.Instance.PopAllAsync();
		}
	}
}
