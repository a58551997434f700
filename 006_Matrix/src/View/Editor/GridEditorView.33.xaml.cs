using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Matrix.View.Editor;
using System.Collections.Generic;
using Matrix.View.Controls.IControls.DPrediction;
using Matrix.View.Controls.IControls;
using Matrix.Shared.ViewModels;
using Matrix.Helpers;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.Helpers.IControlConverters;
using System.Text.Json;
using Matrix.Shared.Enums;

namespace Matrix.View.Editor
{
	public partial class GridEditorView : DisposableContent
	{
		#region Initiation theme colors

		void ApplyExistingFormStyle(bool checkDb)
		{
		}

		#endregion

		private void RemoveVMProp(KeyValuePair<ActionControlsHidden, (Matrix.Shared.Enums.ControlDataType datatype, ACMethod value)>? cp)
		{
			// A null entry is ignored, so callers can pass a lookup result without checking it.
			if (cp != null)
			{
				VM.CurrentSource.CPV.Remove(cp.Value);
			}
		}

		#region Cell design popup template

		private DataTemplate CreateCellDesignTemplate()
		{
			return new DataTemplate(() =>
			{
				var frame = new ThicknedFrame();
				// The popup's binding context follows GridWorkingArea's view model, so it tracks
				// the current cell's design provider.
				frame.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.CurrentCellDesignProvider", source: GridWorkingArea));
				frame.Style = (Style)FindStaticResource("PopupThicknedFrameBase");

				var content = new ContentView();
				content.SetBinding(Element.ClassIdProperty, new TemplateBinding("ClassId"));
				content.ControlTemplate = (ControlTemplate)FindStaticResource("DynamicTextPositionAndImageOptionsTemplate");
				content.WidthRequest = 275d;

				frame.SetValue(ThicknedFrame.ContentTemplateProperty, content);
				return frame;
			});
		}

		#endregion

		/// <summary>
		/// Property injection runs after InitializeComponent, so injected members are null during
		/// XAML construction. MainPage's binding context is tried first, then Shell's; if neither
		/// is a MainViewModel, nothing is injected.
		/// </summary>
		public GridEditorView()
		{
			InitializeComponent();
			if (Application.Current.MainPage.BindingContext is MainViewModel mmv)
				mmv.App.Container.InjectProperties(this);
			else if (Shell.Current.BindingContext is MainViewModel msv)
				msv.App.Container.InjectProperties(this);

			// The Clear handler is attached on every Loaded event, so a page loaded more than once
			// subscribes again each time.
			this.Loaded += (s, e) =>
			{
				if (Xamarin.Forms.Application.Current is App app)
				{
					app.Clear += () =>
					{
						Dispose();
						GC.Collect();
					};
				}
			};
		}
	}
}
