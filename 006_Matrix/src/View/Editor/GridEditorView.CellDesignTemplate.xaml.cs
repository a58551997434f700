/*
 * Holds GridEditorView's cell design popup template. Each time the template is realised, it builds
 * a new ThicknedFrame whose binding context tracks GridWorkingArea's CurrentCellDesignProvider,
 * and whose content takes its layout from the DynamicTextPositionAndImageOptionsTemplate resource.
 */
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

		#region Cell design popup template

		private DataTemplate CreateCellDesignTemplate()
		{
			return new DataTemplate(() =>
			{
				var frame = new ThicknedFrame();
				// The popup's binding context follows GridWorkingArea's view model, so it tracks
				// the current cell's design provider.
				frame.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.CurrentCellDesignProvider", source: GridWorkingArea));
				// FindStaticResource runs inside the factory, so the style lookup happens when the
				// template is realised, not when it is created.
				frame.Style = (Style)FindStaticResource("PopupThicknedFrameBase");

				var content = new ContentView();
				// ClassId comes from the templated parent through TemplateBinding, so the content
				// carries whatever ClassId the host element has.
				content.SetBinding(Element.ClassIdProperty, new TemplateBinding("ClassId"));
				content.ControlTemplate = (ControlTemplate)FindStaticResource("DynamicTextPositionAndImageOptionsTemplate");
				content.WidthRequest = 275d;

				frame.SetValue(ThicknedFrame.ContentTemplateProperty, content);
				return frame;
			});
		}

		#endregion

	}
}
