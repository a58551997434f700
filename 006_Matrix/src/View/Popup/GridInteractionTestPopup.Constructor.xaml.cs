/*
 * Builds the grid interaction test popup by loading its XAML, then supplying the play/stop buttons
 * control template in code.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
	public partial class GridInteractionTestPopup : PopupPage, IView
    {
    #region ======================================= PUBLIC EVENTS & PROPERTIES =======================================
    #endregion

    #region =========================================== PRIVATE PROPERTIES ===========================================
    #endregion

    #region ============================================= CONSTRUCTORS ===============================================
		public GridInteractionTestPopup()
		{
			InitializeComponent();
			// Set after InitializeComponent so the XAML-loaded resources exist; the indexer
			// replaces any entry under this key, and each use of the template runs the lambda to
			// build fresh content.
			Resources["PlayAndStopButtonsTemplate"] = new ControlTemplate(() => CreateAutoscanButtonsTemplate().CreateContent());
		}
    #endregion
	}
}
