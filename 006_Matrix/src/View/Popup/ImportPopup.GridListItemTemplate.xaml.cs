/*
 * Builds in code the visual tree for one entry of the import popup's grid list. It holds a preview
 * image and a footer with a small icon and a name label. These sit inside two rounded borders
 * within a two-row grid. The grid is handed to an AutoresizeLayout, which is returned as the
 * item's root.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using SkiaSharp;
using Matrix.Helpers;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.View.Controls;

namespace Matrix.View.Popup {
	public partial class ImportPopup : PopupPage , IView {
		
		private sealed partial class GridListItemTemplate {
			/// <summary>
			/// Creates new controls on every call, so each list item gets its own instances instead
			/// of sharing them.
			/// </summary>
			internal object LoadDataTemplate() {
				var _templateRoot = new  AutoresizeLayout ();
				var selectedGridPreviewImage = new Image () {Source
				 = 
				(ImageSource)new ImageSourceConverter().ConvertFromInvariantString("Images\\AnteprimaGriglia.png"), Aspect
				 = 
				Aspect.AspectFill, StyleId
				 = 
				"SelectedGridPreviewImage"};
				// Attaching a name scope to the root and registering the preview image there lets
				// FindByName on this item find its own SelectedGridPreviewImage.
				var nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(_templateRoot, nameScope);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("SelectedGridPreviewImage", selectedGridPreviewImage);
				var nameLabel = new Label () {Style
				 = 
				((Style)Application.Current.Resources["TextStyleDark"]), FontSize
				 = 
				(double)new FontSizeConverter().ConvertFromInvariantString("15"), VerticalOptions
				 = 
				LayoutOptions.Center, HorizontalOptions
				 = 
				LayoutOptions.Start};
				// The label text comes from Name on the binding context the item inherits; it is
				// the only per-item value in this tree.
				nameLabel.SetBinding(Label.TextProperty, new Binding() {Path=@"Name"});
				var footer = new StackLayout () {Orientation
				 = 
				StackOrientation.Horizontal, Margin
				 = 
				new Thickness (10,0,10,0), Children =
				{new Image () {Source
				 = 
				(ImageSource)new ImageSourceConverter().ConvertFromInvariantString("Images\\GrigliaMini.png"), HeightRequest
				 = 
				20, WidthRequest
				 = 
				20, VerticalOptions
				 = 
				LayoutOptions.Center, HorizontalOptions
				 = 
				LayoutOptions.Start}, nameLabel}};
				// Row 1 is the 20* row of the inner grid built below, so the footer gets the
				// bottom fifth and the preview border keeps row 0.
				Grid.SetRow(footer, 1);
				// The inner border's bottom margin of -6 lets it reach 6 units past its row toward
				// the footer.
				var content = new Grid () {Children =
				{new Syncfusion.XForms.Border.SfBorder () {CornerRadius
				 = 
				new Thickness (10), BorderColor
				 = 
				((Color)Application.Current.Resources["SecondaryColorLightTheme"]), BackgroundColor
				 = 
				((Color)Application.Current.Resources["SecondaryColorLightTheme"]), Margin
				 = 
				new Thickness (15), Content =
				new Grid () {RowDefinitions =
				{new RowDefinition () {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("80*")}, new RowDefinition () {Height
				 = 
				(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("20*")}}, Children =
				{new Syncfusion.XForms.Border.SfBorder () {CornerRadius
				 = 
				new Thickness (7), BorderColor
				 = 
				((Color)Application.Current.Resources["SecondaryColorLightTheme"]), BackgroundColor
				 = 
				Color.White, VerticalOptions
				 = 
				LayoutOptions.FillAndExpand, HorizontalOptions
				 = 
				LayoutOptions.FillAndExpand, Margin
				 = 
				new Thickness (10,10,10,-6), Content =
				new Grid () {Children =
				{selectedGridPreviewImage}}}, footer}}}}};
				_templateRoot.SetValue(AutoresizeLayout.EntityPreviewProperty, true);
				// The finished grid goes to the layout through ContentTemplateProperty rather than
				// being added as a child.
				_templateRoot.SetValue(AutoresizeLayout.ContentTemplateProperty, content);
				return _templateRoot;
			}
		}
	}
}
