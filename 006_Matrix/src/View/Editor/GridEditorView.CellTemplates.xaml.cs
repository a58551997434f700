/*
 * Builds the item views for GridEditorView's data templates in code rather than by parsing markup
 * at run time. Each template class has a LoadDataTemplate that creates its objects and records
 * their markup source position for visual diagnostics. It then gives the root Grid its own name
 * scope, registers an EditorShapeContainer as "ShapeCont", binds that container's BindingContext
 * and ContentConfiguration, and returns the Grid. GridCellTemplate also adds a small badge frame
 * shown by a data trigger, and resolves two static resources through CreateServiceProvider, so its
 * parentValues must be assigned before loading. BottomCardTemplate wires the same shape container
 * onto a light gray grid with no badge.
 */
namespace Matrix.View.Editor 
{
	using System;
	using System.Linq;
	using System.Reflection;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Xamarin.Forms.Xaml.Diagnostics;
	using Xamarin.Forms.Xaml.Internals;
	using Xamarin.Forms.Internals;
	using Matrix.View.Controls;
	using Matrix.View.Controls.IControls;

	public partial class GridEditorView : DisposableContent
	{

		private sealed partial class GridCellTemplate
		{
		    /// <summary>The template's parent chain, searched for resources.</summary>
		    internal object[] parentValues;

			/// <summary>
			/// Creates a new tree on every call, so each cell gets its own controls. The root Grid
			/// holds the shape container first and the badge frame second, and later Grid children
			/// draw over earlier ones, so the badge sits on top of the shape.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var contextBinding = new BindingExtension();
					// Every object is created and tagged with its markup source position before
					// any property is set; all wiring happens further down once every piece
					// exists.
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(contextBinding, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2647, 93);

				var configurationBinding = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(configurationBinding, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2648, 93);

				var viewsManager = new IControlViewsManager();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(viewsManager, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2649, 94);

				var shapeContainer =new EditorShapeContainer ();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(shapeContainer, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2645, 90);

				var cellColorResource = new StaticResourceExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(cellColorResource, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2654, 93);

				var checkNumberConverterResource = new StaticResourceExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(checkNumberConverterResource, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2664, 101);

				var cellsCountBinding = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(cellsCountBinding, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2664, 101);

				var visibleSetter = new Setter();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(visibleSetter, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2667, 102);

				var severalCellsTrigger = new DataTrigger(typeof(Frame));
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(severalCellsTrigger, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2663, 98);

				var badgeImage = new Image();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(badgeImage, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2670, 94);

				var badgeFrame = new Frame();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(badgeFrame, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2652, 90);

					var cellGrid =new Grid ();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(cellGrid, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2644, 86);

					// A fresh name scope per call keeps "ShapeCont" unique within each cell's
					// tree, so many cells can register the same name without clashing.
					global::Xamarin.Forms.Internals.INameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
					global::Xamarin.Forms.Internals.NameScope.SetNameScope(cellGrid, nameScope);

					nameScope.RegisterName ("ShapeCont", shapeContainer);
				// The registered name becomes the StyleId only when none has been set already.
				if (shapeContainer.StyleId == null)
					shapeContainer.StyleId = "ShapeCont";
				// With no Source, this binding reads from the context the container inherits from
				// the cell item. So the container's own context becomes the item's
				// DisplayedCellDescriptor.DisplayedIControlViewModel, and the CurrentValue binding
				// below then resolves against that view model.
				contextBinding.Path = "DisplayedCellDescriptor.DisplayedIControlViewModel";
				var contextBindingBase = ((IMarkupExtension<BindingBase>)contextBinding).ProvideValue(null);
				shapeContainer.SetBinding (global::Xamarin.Forms.BindableObject.BindingContextProperty, contextBindingBase);
				// OneWay lets changes to CurrentValue flow into ContentConfiguration, while
				// changes on the container are never written back to the view model.
				configurationBinding.Mode = global::Xamarin.Forms.BindingMode.OneWay;
				configurationBinding.Path = "CurrentValue";
				var configurationBindingBase = ((IMarkupExtension<BindingBase>)configurationBinding).ProvideValue(null);
				shapeContainer.SetBinding (global::Matrix.View.Controls.EditorShapeContainer.ContentConfigurationProperty, configurationBindingBase);
				// A separate IControlViewsManager is made per load and set as the container's
				// Content, so cells share no views manager.
				shapeContainer.SetValue (global::Matrix.View.Controls.EditorShapeContainer.ContentProperty, viewsManager);
				cellGrid.Children.Add (shapeContainer);
				// With a 15 by 15 size request and 5 units of padding on every side, the image is
				// left about 15 − 2×5 = 5 units each way.
				badgeFrame.SetValue (global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(5d));
				cellColorResource.Key = "CellColor";
				// The parent chain passed for lookup starts at the badge frame, then the cell
				// grid, then parentValues, so resources are searched from the nearest element
				// outward. Concat throws ArgumentNullException if parentValues is still null, and
				// the cast below throws InvalidCastException if "CellColor" is not a Color.
				var cellColor = cellColorResource.ProvideValue (CreateServiceProvider(new object[]{ badgeFrame, cellGrid, }.Concat (this.parentValues).ToArray(), global::Xamarin.Forms.VisualElement.BackgroundColorProperty, nameScope, 2654, 93));
				badgeFrame.BackgroundColor = (Color)cellColor;
				// The radius is a float because Frame.CornerRadiusProperty is float-typed; the
				// size requests below are doubles to match their properties.
				badgeFrame.SetValue (global::Xamarin.Forms.Frame.CornerRadiusProperty, 15f);
				badgeFrame.SetValue (global::Xamarin.Forms.VisualElement.HeightRequestProperty, 15d);
				badgeFrame.SetValue (global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.End);
				// The badge starts hidden. Only the trigger added below shows it, and when the
				// trigger's condition stops matching, the frame falls back to this false value.
				badgeFrame.SetValue (global::Xamarin.Forms.VisualElement.IsVisibleProperty, false);
				badgeFrame.SetValue (global::Xamarin.Forms.VisualElement.OpacityProperty, 0.5);
				badgeFrame.SetValue (global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
				badgeFrame.SetValue (global::Xamarin.Forms.VisualElement.WidthRequestProperty, 15d);
				checkNumberConverterResource.Key = "CheckNumberConverter";
				// The target here is the Converter property of BindingExtension, found by
				// reflection, because the resource feeds a markup extension's property rather than
				// a bindable property. The chain therefore begins at the binding itself, then the
				// trigger, frame and grid.
				var checkNumberConverter = checkNumberConverterResource.ProvideValue (CreateServiceProvider(new object[]{ cellsCountBinding, severalCellsTrigger, badgeFrame, cellGrid, }.Concat (this.parentValues).ToArray(), typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty ("Converter"), nameScope, 2664, 101));
				cellsCountBinding.Converter = (IValueConverter)checkNumberConverter;
				// This string goes unchanged to the converter on every conversion.
				cellsCountBinding.ConverterParameter = "1,higher";
				// The frame is a sibling of the shape container, so this path resolves against the
				// cell item itself and not the view model. For example, an item whose
				// AssociatedCellContainer.Cells holds 3 entries hands 3 to the converter.
				cellsCountBinding.Path = "AssociatedCellContainer.Cells.Count";
				var cellsCountBindingBase = ((IMarkupExtension<BindingBase>)cellsCountBinding).ProvideValue(null);
				severalCellsTrigger.Binding = cellsCountBindingBase;
				// The trigger compares the converter's result to this value and applies its
				// setters only while they match.
				severalCellsTrigger.Value = "True";
				visibleSetter.Property = global::Xamarin.Forms.VisualElement.IsVisibleProperty;
				visibleSetter.Value = true;
				severalCellsTrigger.Setters.Add (visibleSetter);
				badgeFrame.Triggers.Add (severalCellsTrigger);
				// The path string goes through the same ImageSourceConverter that markup uses for
				// string image sources.
				badgeImage.SetValue (global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("Images\\MatrixLogoMini.png"));
				badgeFrame.Content = badgeImage;
				cellGrid.Children.Add (badgeFrame);
				return cellGrid;
			}

			/// <summary>
			/// Packs what StaticResourceExtension.ProvideValue needs: the target object with its
			/// parent chain and target property, the name scope, a type resolver, and the markup
			/// position used when a lookup fails. One SimpleValueTargetProvider answers both
			/// IProvideValueTarget and IReferenceProvider, so both see the same chain and scope.
			/// </summary>
			private static global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider CreateServiceProvider(object[] objectAndParents, object targetProperty, global::Xamarin.Forms.Internals.INameScope scope, int lineNumber, int linePosition)
			{
				var valueTargetProvider = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(objectAndParents, targetProperty, scope);
				var serviceProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
				serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), valueTargetProvider);
				serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), valueTargetProvider);
				var namespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
				// The prefix map mirrors the markup's namespace declarations so that prefixed type
				// names resolve. Here "res" and "res1" both map to Matrix.Resources.
				namespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
				namespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
				namespaceResolver.Add("behaviors", "clr-namespace:Xamarin.Forms.BehaviorsPack;assembly=Xamarin.Forms.BehaviorsPack");
				namespaceResolver.Add("border", "clr-namespace:Syncfusion.XForms.Border;assembly=Syncfusion.Core.XForms");
				namespaceResolver.Add("combobox", "clr-namespace:Syncfusion.XForms.ComboBox;assembly=Syncfusion.SfComboBox.XForms");
				namespaceResolver.Add("control", "clr-namespace:ExtendedControls.ExtCollectionView.XForms.Control;assembly=ExtendedControls.ExtCollectionView.XForms");
				namespaceResolver.Add("controls", "clr-namespace:Matrix.View.Controls");
				namespaceResolver.Add("customgrid", "clr-namespace:Matrix.View.Controls.CustomGrid");
				namespaceResolver.Add("enums", "clr-namespace:Matrix.Shared.Enums");
				namespaceResolver.Add("helpers", "clr-namespace:Matrix.Helpers");
				namespaceResolver.Add("icontrolconverters", "clr-namespace:Matrix.Helpers.IControlConverters");
				namespaceResolver.Add("icontrols", "clr-namespace:Matrix.View.Controls.IControls");
				namespaceResolver.Add("listCollection", "clr-namespace:System.Collections.Generic;assembly=netstandard");
				namespaceResolver.Add("numericTextBox", "clr-namespace:Syncfusion.SfNumericTextBox.XForms;assembly=Syncfusion.SfNumericTextBox.XForms");
				namespaceResolver.Add("prediction", "clr-namespace:Matrix.View.Controls.IControls.DPrediction");
				namespaceResolver.Add("res", "clr-namespace:Matrix.Resources");
				namespaceResolver.Add("res1", "clr-namespace:Matrix.Resources");
				namespaceResolver.Add("sfListView", "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
				namespaceResolver.Add("vm", "clr-namespace:Matrix.Shared.ViewModels");
				// Namespaces given without an assembly are looked up in the assembly that contains
				// GridCellTemplate.
				serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(namespaceResolver, typeof (GridEditorView.GridCellTemplate).GetTypeInfo ().Assembly));
				// The position is passed in per call, so each resource lookup reports its own
				// location in the markup.
				serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider (new global::Xamarin.Forms.Xaml.XmlLineInfo (lineNumber, linePosition)));
				return serviceProvider;
			}
		}

		/// <summary>
		/// Builds the bottom card view, which has the same shape container and binding order as
		/// GridCellTemplate but sits on a light gray grid with no badge. It resolves no static
		/// resources, so it never needs a service provider or reads parentValues.
		/// </summary>
		private sealed class BottomCardTemplate
		{
			internal object[] parentValues;
			internal global::Matrix.View.Editor.GridEditorView root;
			internal object LoadDataTemplate()
			{
				var contextBinding = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(contextBinding, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2852, 101);

				var configurationBinding = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(configurationBinding, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2853, 101);

				var viewsManager = new IControlViewsManager();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(viewsManager, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2854, 102);

				var shapeContainer =new EditorShapeContainer ();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(shapeContainer, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2850, 98);

					var cardGrid =new Grid ();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(cardGrid, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2848, 94);

					global::Xamarin.Forms.Internals.INameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
					global::Xamarin.Forms.Internals.NameScope.SetNameScope(cardGrid, nameScope);

					// As in GridCellTemplate, the name scope belongs to this call's card grid, so
					// each card has its own "ShapeCont".
					nameScope.RegisterName ("ShapeCont", shapeContainer);
				if (shapeContainer.StyleId == null)
					shapeContainer.StyleId = "ShapeCont";
				cardGrid.SetValue (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.LightGray);
				// The card's item is expected to expose DisplayedIControlViewModel directly,
				// unlike a grid cell, which reaches it through DisplayedCellDescriptor.
				// CurrentValue is then read from that view model.
				contextBinding.Path = "DisplayedIControlViewModel";
				var contextBindingBase = ((IMarkupExtension<BindingBase>)contextBinding).ProvideValue(null);
				shapeContainer.SetBinding (global::Xamarin.Forms.BindableObject.BindingContextProperty, contextBindingBase);
				configurationBinding.Mode = global::Xamarin.Forms.BindingMode.OneWay;
				configurationBinding.Path = "CurrentValue";
				var configurationBindingBase = ((IMarkupExtension<BindingBase>)configurationBinding).ProvideValue(null);
				shapeContainer.SetBinding (global::Matrix.View.Controls.EditorShapeContainer.ContentConfigurationProperty, configurationBindingBase);
				// Each card gets its own IControlViewsManager as the container's content, in the
				// same way a grid cell does.
				shapeContainer.SetValue (global::Matrix.View.Controls.EditorShapeContainer.ContentProperty, viewsManager);
				cardGrid.Children.Add (shapeContainer);
				return cardGrid;
			}
		}

		private sealed partial class bdt
		{
			internal object[] parentValues;
			internal GridEditorView root;

		}
	}
}
