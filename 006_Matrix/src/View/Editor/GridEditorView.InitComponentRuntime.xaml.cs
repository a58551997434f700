/*
 * Builds the editor view's visual tree from its XAML markup and then ties each named element of
 * that markup to a field of the partial GridEditorView class, so the rest of the class can reach
 * those controls directly. __InitComponentRuntime first loads the markup into this instance, which
 * creates the elements and registers their names in the view's name scope. It then resolves the
 * names one by one with typed FindByName lookups and stores the results in fields shared with the
 * other parts of the class. Any code that relies on these fields being set here has to run after
 * this method.
 */
using ExtendedControls.ExtCollectionView.XForms.Template;
using FFImageLoading.Forms;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.ViewModels;
using MimeKit.Cryptography;
using Plugin.FilePicker.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syncfusion.ListView.XForms;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Models;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Enums;
using static Matrix.View.Controls.CustomGrid.CustomGrid;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
		/// <summary>
		/// Loads the XAML and wires up the named controls. Every step after the load depends on it,
		/// so the load must stay first; the lookups that follow only read the name scope and do not
		/// depend on each other's order.
		/// </summary>
		private void __InitComponentRuntime()
		{
			// Parses the markup tied to the GridEditorView type and applies it to this instance,
			// creating the child elements and registering each named element in this view's name
			// scope. Before this call the scope has no entries, so a lookup moved above it would
			// find nothing.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(GridEditorView));
			// Each lookup pairs a string with a field, and the string must match the name given to
			// the element in the markup. Renaming an element in only one place breaks the pairing
			// for that field, so rename both together.
			GridWorkingArea = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DisposableContent> (this, "GridWorkingArea");
			// The type argument of each lookup must match, or be a base of, the element type
			// declared in the markup. Changing an element's type in the markup means changing the
			// type here and the field's declared type as well.
			MainGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "MainGrid");
			ManageWindowSizeReactiveLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "ManageWindowSizeReactiveLayout");
			CloseWindowReactiveLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "CloseWindowReactiveLayout");
			// Like the other ReactiveLayout and custom-control fields, this one is typed against
			// the app's own Matrix.View.Controls namespace, written fully qualified with global::
			// so no using alias or similarly named member can redirect it.
			LeftPathButtons = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPathLayout> (this, "LeftPathButtons");
			PageTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "PageTitle");
			OpenRightMenu = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "OpenRightMenu");
			// ExpBottom, ExpTop, Sync and SyncP all share the SyncPanels type but are four
			// separate elements. Code in the other parts of the class tells them apart only by
			// which field it reads.
			ExpBottom = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.SyncPanels> (this, "ExpBottom");
			ExpandedUpButtonsBar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "ExpandedUpButtonsBar");
			AddButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "AddButton");
			MultipleSelectionButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "MultipleSelectionButton");
			CopyButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "CopyButton");
			PasteButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "PasteButton");
			DeleteButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "DeleteButton");
			InsertButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "InsertButton");
			LayoutButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "LayoutButton");
			GridOptionsButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "GridOptionsButton");
			ExpTop = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.SyncPanels> (this, "ExpTop");
			Sync = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.SyncPanels> (this, "Sync");
			// CommandsPanel, CellContentsPanel, AppearancePanel, ManageGridCommandsPopup and
			// CellStyleAlert are DPopupLayout instances. DPopupView instances such as
			// UpButtonsBarPopups are a different type, so the two groups cannot be swapped in
			// these lookups.
			CommandsPanel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupLayout> (this, "CommandsPanel");
			ActionsPanelBody = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.RangeGrid> (this, "ActionsPanelBody");
			CellPluginsListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.CustomListView> (this, "CellPluginsListView");
			SyncP = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.SyncPanels> (this, "SyncP");
			LeftCellOptions = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.RangeGrid> (this, "LeftCellOptions");
			CellContentsPanel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupLayout> (this, "CellContentsPanel");
			ResizeCellOptionsButton1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "ResizeCellOptionsButton1");
			CellContentsPanelBody = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "CellContentsPanelBody");
			DynamicSpecialCellsContentsOptions = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView> (this, "DynamicSpecialCellsContentsOptions");
			TextImageOptions = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "TextImageOptions");
			// CellTextEditor is the built-in Xamarin.Forms Editor, not a custom control. Its
			// members are the standard ones of that framework class.
			CellTextEditor = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Editor> (this, "CellTextEditor");
			OpenTextEditorButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "OpenTextEditorButton");
			RemoveImageButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "RemoveImageButton");
			AddImageButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "AddImageButton");
			// The read and write DCheckBox fields are two separate controls. Setting one does
			// nothing to the other unless code elsewhere links them.
			ReadCellTextPluginDCheckBox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DCheckBox> (this, "ReadCellTextPluginDCheckBox");
			WriteCellTextPluginDCheckBox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DCheckBox> (this, "WriteCellTextPluginDCheckBox");
			AppearancePanel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupLayout> (this, "AppearancePanel");
			ResizeCellOptionsButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "ResizeCellOptionsButton");
			StyleOptions = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "StyleOptions");
			StylePreview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "StylePreview");
			NewStyleButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "NewStyleButton");
			TextImageAppearanceOptions = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "TextImageAppearanceOptions");
			SpecialCellsAppearanceOptions = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.RangeStack> (this, "SpecialCellsAppearanceOptions");
			SpecialCellsBackgroundColorButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "SpecialCellsBackgroundColorButton");
			SpecialCellsAccessibilityOptionsContentView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView> (this, "SpecialCellsAccessibilityOptionsContentView");
			CentralItemsGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "CentralItemsGrid");
			// Autoresize and AutoResizeGrid differ only in letter case and are separate elements
			// with different types, AutoresizeLayout and Grid. Take care to use the exact spelling
			// when referring to either one.
			Autoresize = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.AutoresizeLayout> (this, "Autoresize");
			AutoResizeGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "AutoResizeGrid");
			// thicknedFrame starts with a lowercase letter, unlike the fields around it. The
			// lookup string and any uses of the field must keep that spelling exactly.
			thicknedFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame> (this, "thicknedFrame");
			// Inside this class the field named CustomGrid hides the type of the same name.
			// Writing the type fully qualified with global:: keeps the type argument pointing at
			// the type rather than the field.
			CustomGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.CustomGrid.CustomGrid> (this, "CustomGrid");
			CellFolderPanel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DBackdropView> (this, "CellFolderPanel");
			CardListOpenButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "CardListOpenButton");
			CellsInsideFolderBadge = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label> (this, "CellsInsideFolderBadge");
			// BottomCardsList comes from the ExtendedControls collection view rather than the
			// Xamarin.Forms CollectionView. The lookup has to name that type for the stored field
			// to expose its extra members.
			BottomCardsList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::ExtendedControls.ExtCollectionView.XForms.Control.ExtendedCollectionView> (this, "BottomCardsList");
			// UpButtonsBarPopups, LateralPanelsPopups and FreePopups are three separate DPopupView
			// hosts. Each is a distinct element in the name scope.
			UpButtonsBarPopups = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupView> (this, "UpButtonsBarPopups");
			LateralPanelsPopups = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupView> (this, "LateralPanelsPopups");
			FreePopups = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupView> (this, "FreePopups");
			MenuPopup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView> (this, "MenuPopup");
			ManageGridCommandsPopup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupLayout> (this, "ManageGridCommandsPopup");
			GridExecutionPluginListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.ListView.XForms.SfListView> (this, "GridExecutionPluginListView");
			CloseButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "CloseButton");
			AddNewStylePopup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid> (this, "AddNewStylePopup");
			// StyleNameInput and StyleNameTextBox are resolved as two separate elements, a
			// DInputLayout and an Entry. Code that reads the typed style name uses the Entry
			// field.
			StyleNameInput = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DInputLayout> (this, "StyleNameInput");
			StyleNameTextBox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry> (this, "StyleNameTextBox");
			ApplyStyleCheckBox = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DCheckBox> (this, "ApplyStyleCheckBox");
			DoneButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ReactiveLayout> (this, "DoneButton");
			CellStyleAlert = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupLayout> (this, "CellStyleAlert");
			FontFamiliesPopup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupView> (this, "FontFamiliesPopup");
			ColorPickerPopup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupView> (this, "ColorPickerPopup");
			// GridBackgroundColorPicker, CellBackgroundColorPicker, CellBorderColorPicker and
			// CellTextColorPicker are four independent DSolidColorPicker elements. Each field
			// refers to its own picker.
			GridBackgroundColorPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DSolidColorPicker> (this, "GridBackgroundColorPicker");
			ManageGradients = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout> (this, "ManageGradients");
			// GradientTypePicker is a standard Xamarin.Forms Picker. GradientColor1 and
			// GradientColor2 are DCheckBox elements fetched on their own, separately from the
			// RadioButtonsGroup that follows.
			GradientTypePicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker> (this, "GradientTypePicker");
			GradientColorsSelector = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.RadioButtonsGroup> (this, "GradientColorsSelector");
			GradientColor1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DCheckBox> (this, "GradientColor1");
			GradientColor2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DCheckBox> (this, "GradientColor2");
			CellBackgroundColorPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DSolidColorPicker> (this, "CellBackgroundColorPicker");
			// BorderThicnkessSelector keeps this exact spelling in both the field and the lookup
			// string. Correcting it in one place only would break the match with the markup name.
			BorderThicnkessSelector = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DSlider> (this, "BorderThicnkessSelector");
			CellBorderColorPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DSolidColorPicker> (this, "CellBorderColorPicker");
			CellTextColorPicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DSolidColorPicker> (this, "CellTextColorPicker");
			ShapeListPopup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DPopupView> (this, "ShapeListPopup");
			// RadiusSelector and BorderThicnkessSelector are both DSlider elements, resolved
			// separately by name.
			RadiusSelector = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.DSlider> (this, "RadiusSelector");
			// The field ShapesList has the same name as its type, Matrix.View.Controls.ShapesList.
			// The type is written fully qualified here in the same way as CustomGrid above.
			ShapesList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Matrix.View.Controls.ShapesList> (this, "ShapesList");
		}
	}
}
