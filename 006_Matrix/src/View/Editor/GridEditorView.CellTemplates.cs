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
			/// Builds one grid cell: an EditorShapeContainer holding the cell's editing control,
			/// plus a small corner badge frame that shows only when the cell's container groups
			/// more than one cell. Returns the root Grid, which owns its own name scope.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var __extension2 = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension2, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2647, 93);

				var __extension3 = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension3, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2648, 93);

				var __extension4 = new IControlViewsManager();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension4, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2649, 94);

				var __extension1 =new EditorShapeContainer ();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension1, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2645, 90);

				var __extension5 = new StaticResourceExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension5, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2654, 93);

				var __extension6 = new StaticResourceExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension6, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2664, 101);

				var __extension7 = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension7, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2664, 101);

				var __extension8 = new Setter();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension8, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2667, 102);

				var __extension9 = new DataTrigger(typeof(Frame));
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension9, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2663, 98);

				var __extension10 = new Image();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension10, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2670, 94);

				var __extension11 = new Frame();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension11, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2652, 90);

					var __extension =new Grid ();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2644, 86);

					global::Xamarin.Forms.Internals.INameScope __scope = new global::Xamarin.Forms.Internals.NameScope();
					global::Xamarin.Forms.Internals.NameScope.SetNameScope(__extension, __scope);

					// Registered in the per-template name scope, so each cell gets its own
					// "ShapeCont" and names never clash across cells.
					__scope.RegisterName ("ShapeCont", __extension1);
				if (__extension1.StyleId == null)
					__extension1.StyleId = "ShapeCont";
				// The container's BindingContext is narrowed to the cell's control view model, so
				// the next binding on "CurrentValue" resolves against that view model, not the
				// template item. Reordering these two bindings does not change that, since both
				// are bindings resolved later.
				__extension2.Path = "DisplayedCellDescriptor.DisplayedIControlViewModel";
				var __BindingBase1 = ((IMarkupExtension<BindingBase>)__extension2).ProvideValue(null);
				__extension1.SetBinding (global::Xamarin.Forms.BindableObject.BindingContextProperty, __BindingBase1);
				// OneWay: the container only reads the value to configure its content; edits flow
				// back through the view model, not through this binding.
				__extension3.Mode = global::Xamarin.Forms.BindingMode.OneWay;
				__extension3.Path = "CurrentValue";
				var __BindingBase2 = ((IMarkupExtension<BindingBase>)__extension3).ProvideValue(null);
				__extension1.SetBinding (global::Matrix.View.Controls.EditorShapeContainer.ContentConfigurationProperty, __BindingBase2);
				// The container's content is a fresh IControlViewsManager per template instance,
				// so every cell owns its own manager.
				__extension1.SetValue (global::Matrix.View.Controls.EditorShapeContainer.ContentProperty, __extension4);
				__extension.Children.Add (__extension1);
				// Badge frame: 15 by 15 with corner radius 15, anchored top-right (End, Start),
				// half transparent at opacity 0.5.
				__extension11.SetValue (global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(5d));
				__extension5.Key = "CellColor";
				// The CellColor resource is looked up through the frame and grid plus the parent
				// values handed to this template, so it resolves from the enclosing page's
				// resources. Lookup fails if no ancestor defines the key.
				var __value1 = __extension5.ProvideValue (CreateServiceProvider(new object[]{ __extension11, __extension, }.Concat (this.parentValues).ToArray(), global::Xamarin.Forms.VisualElement.BackgroundColorProperty, __scope, 2654, 93));
				// The cast to Color requires the CellColor resource to be a Color; any other type
				// throws when the template loads.
				__extension11.BackgroundColor = (Color)__value1;
				__extension11.SetValue (global::Xamarin.Forms.Frame.CornerRadiusProperty, 15f);
				__extension11.SetValue (global::Xamarin.Forms.VisualElement.HeightRequestProperty, 15d);
				__extension11.SetValue (global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.End);
				// Hidden by default; only the DataTrigger added below turns it on. Removing this
				// line would show the badge for every cell.
				__extension11.SetValue (global::Xamarin.Forms.VisualElement.IsVisibleProperty, false);
				__extension11.SetValue (global::Xamarin.Forms.VisualElement.OpacityProperty, 0.5);
				__extension11.SetValue (global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
				__extension11.SetValue (global::Xamarin.Forms.VisualElement.WidthRequestProperty, 15d);
				__extension6.Key = "CheckNumberConverter";
				// The converter resource is resolved with the binding, trigger, frame and grid as
				// parents, so its lookup also walks up to the page resources.
				var __value2 = __extension6.ProvideValue (CreateServiceProvider(new object[]{ __extension7, __extension9, __extension11, __extension, }.Concat (this.parentValues).ToArray(), typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty ("Converter"), __scope, 2664, 101));
				__extension7.Converter = (IValueConverter)__value2;
				// The converter gets the count and the parameter "1,higher", and its result is
				// compared with the trigger Value "True". So with the badge shown only above one
				// cell, a count of 2 shows it, while 1 or 0 leaves IsVisible at false.
				__extension7.ConverterParameter = "1,higher";
				// Path walks from the template's binding context through AssociatedCellContainer
				// to the cell list's count. If any link is null, the binding yields no value, the
				// trigger never matches and the badge stays hidden.
				__extension7.Path = "AssociatedCellContainer.Cells.Count";
				var __BindingBase3 = ((IMarkupExtension<BindingBase>)__extension7).ProvideValue(null);
				__extension9.Binding = __BindingBase3;
				// DataTrigger compares against the string "True", so the converter result must
				// match it in the trigger's comparison. Leaving the trigger's condition unmet
				// reverts the Setter and hides the frame again.
				__extension9.Value = "True";
				__extension8.Property = global::Xamarin.Forms.VisualElement.IsVisibleProperty;
				__extension8.Value = true;
				__extension9.Setters.Add (__extension8);
				__extension11.Triggers.Add (__extension9);
				__extension10.SetValue (global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("Images\\MatrixLogoMini.png"));
				__extension11.Content = __extension10;
				// The frame is added after the container, so it draws on top of the editor in the
				// same grid cell.
				__extension.Children.Add (__extension11);
				return __extension;
			}

			/// <summary>
			/// Builds the service provider that StaticResourceExtension needs: the target object
			/// chain for resource lookup, the XAML prefixes for type resolution, and line info for
			/// error reports.
			/// </summary>
			private static global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider CreateServiceProvider(object[] objectAndParents, object targetProperty, global::Xamarin.Forms.Internals.INameScope scope, int lineNumber, int linePosition)
			{
				var valueTargetProvider = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(objectAndParents, targetProperty, scope);
				var serviceProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
				serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), valueTargetProvider);
				serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), valueTargetProvider);
				var namespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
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
				// Types are resolved against the assembly that holds GridEditorView.
				serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(namespaceResolver, typeof (GridEditorView.GridCellTemplate).GetTypeInfo ().Assembly));
				serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider (new global::Xamarin.Forms.Xaml.XmlLineInfo (lineNumber, linePosition)));
				return serviceProvider;
			}
		}

		private sealed class BottomCardTemplate
		{
			internal object[] parentValues;
			internal global::Matrix.View.Editor.GridEditorView root;
			/// <summary>
			/// Builds a cell for an empty slot: the same editor container as above, but with no
			/// badge and a light grey background.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var __extension = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2852, 101);

				var __extension1 = new BindingExtension();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension1, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2853, 101);

				var __extension2 = new IControlViewsManager();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension2, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2854, 102);

				var __extension3 =new EditorShapeContainer ();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension3, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2850, 98);

					var __extension4 =new Grid ();
					global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__extension4, new System.Uri("View\\Editor\\GridEditorView.xaml"+";assembly="+"Matrix", System.UriKind.RelativeOrAbsolute), 2848, 94);

					global::Xamarin.Forms.Internals.INameScope __scope = new global::Xamarin.Forms.Internals.NameScope();
					global::Xamarin.Forms.Internals.NameScope.SetNameScope(__extension4, __scope);

					__scope.RegisterName ("ShapeCont", __extension3);
				if (__extension3.StyleId == null)
					__extension3.StyleId = "ShapeCont";
				// LightGray marks this cell as an empty slot rather than a filled one.
				__extension4.SetValue (global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.LightGray);
				// Here the template item itself carries DisplayedIControlViewModel, with no
				// DisplayedCellDescriptor hop as in the filled-cell template.
				__extension.Path = "DisplayedIControlViewModel";
				var __BindingBase1 = ((IMarkupExtension<BindingBase>)__extension).ProvideValue(null);
				__extension3.SetBinding (global::Xamarin.Forms.BindableObject.BindingContextProperty, __BindingBase1);
				__extension1.Mode = global::Xamarin.Forms.BindingMode.OneWay;
				__extension1.Path = "CurrentValue";
				var __BindingBase2 = ((IMarkupExtension<BindingBase>)__extension1).ProvideValue(null);
				__extension3.SetBinding (global::Matrix.View.Controls.EditorShapeContainer.ContentConfigurationProperty, __BindingBase2);
				// Each empty slot also gets its own IControlViewsManager instance.
				__extension3.SetValue (global::Matrix.View.Controls.EditorShapeContainer.ContentProperty, __extension2);
				__extension4.Children.Add (__extension3);
				return __extension4;
			}
		}

		private sealed partial class bdt
		{
			internal object[] parentValues;
			internal GridEditorView root;

		}
	}
}
