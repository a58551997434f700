/*
 * Builds two popup data templates for the grid editor, each wrapping a 300-wide ContentView in a
 * styled ThicknedFrame. Both templates use the same frame style and control template, and differ
 * only in StyleId and a negative margin. Styles and templates are looked up by key, first in this
 * view's resources, then application-wide.
 */
using Matrix.View.Controls;
using Xamarin.Forms;

namespace Matrix.View.Editor
{
	public partial class GridEditorView
	{
		private DataTemplate CreateSelectedIControlInfoPopupTemplate()
		{
			// The factory runs on every instantiation, so each popup gets its own frame and view.
			return new DataTemplate(() =>
			{
				var frame = new ThicknedFrame
				{
					Style = (Style)FindPopupTemplateResource("PopupThicknedFrameBase")
				};

				// A uniform -10 margin extends the content 10 units past each edge.
				var selectedIControlInfoPopup = new ContentView
				{
					StyleId = "SelectedIControlInfoPopup",
					Margin = new Thickness(-10d),
					ControlTemplate = (ControlTemplate)FindPopupTemplateResource("DynamicCellContentTemplate"),
					WidthRequest = 300d
				};

				frame.SetValue(ThicknedFrame.ContentTemplateProperty, selectedIControlInfoPopup);
				return frame;
			});
		}

		private DataTemplate CreateDynamicCellContentsPopupTemplate()
		{
			return new DataTemplate(() =>
			{
				var frame = new ThicknedFrame
				{
					Style = (Style)FindPopupTemplateResource("PopupThicknedFrameBase")
				};

				var dynamicCellContentsPopup = new ContentView
				{
					StyleId = "DynamicCellContentsPopup",
					ControlTemplate = (ControlTemplate)FindPopupTemplateResource("DynamicCellContentTemplate"),
					WidthRequest = 300d
				};

				frame.SetValue(ThicknedFrame.ContentTemplateProperty, dynamicCellContentsPopup);
				return frame;
			});
		}

		private object FindPopupTemplateResource(string key)
		{
			// A key in the view's own resources takes precedence over the same key in application
			// resources.
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
			{
				return value;
			}

			// An unknown key yields null, and the casts then pass a null Style or ControlTemplate
			// on without throwing.
			return null;
		}
	}
}
