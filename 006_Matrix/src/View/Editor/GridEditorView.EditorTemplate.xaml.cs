/*
 * Supplies the grid editor's dynamic-editor popup as a DataTemplate whose factory builds a styled
 * frame, wrapping a content view that draws its visuals through a control template taken from the
 * application resources.
 */
using Matrix.Shared.Models;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    using Controls.IControls;
    using Helpers;
    using Resources;
    using Shared.ViewModels;
    using Syncfusion.SfPopupLayout.XForms;
    using Xamarin.CommunityToolkit.Converters;
    using Xamarin.CommunityToolkit.Markup;
    using Matrix.View.Controls.CustomGrid;
    using Matrix.View.Controls;
    using helpers=Matrix.Helpers;
    using Matrix.Shared.Enums;
    using Matrix.Shared.Services;
    using static Rg.Plugins.Popup.Extensions.PopupExtension;
    using Syncfusion.ListView.XForms;
    using Matrix.View.Controls.IControls.DPrediction;
    using Syncfusion.XForms.Border;
    using Syncfusion.SfNumericUpDown.XForms;
    using ExtendedControls.ExtCollectionView.XForms;
    using Plugin.FilePicker;
    using Plugin.FilePicker.Abstractions;
    using FontAttributes = Xamarin.Forms.FontAttributes;
    using System.IO.Compression;
    using Style = Xamarin.Forms.Style;

    /// <summary>
    /// Defines the <see cref="GridEditorView" />
    /// </summary>
    public partial class GridEditorView : DisposableContent
    {
        #region DataTemplates

        /// <summary>
        /// Returns the DataTemplate for Dynamic Editor
        /// </summary>
        public DataTemplate GetEditorTemplate()
        {
            // The factory runs each time the template is instantiated, so every consumer gets its
            // own frame and content view, and the resource lookups happen then rather than when
            // this method is called.
            return new DataTemplate(() =>
            {
                // The content's margin of -10 pulls it 10 units outward on every side, while the
                // control template supplies its visuals at a requested width of 325, aligned to
                // the start.
                var popUpFrame = new ThicknedFrame
                {
                    Style = (Style)Application.Current.Resources["PopupThicknedFrameBase"],
                    ContentTemplate = new ContentView
                    {
                        Margin = new Thickness(-10),
                        ControlTemplate = (ControlTemplate)Application.Current.Resources["DynamicCellPluginTemplate"],
                        HorizontalOptions = LayoutOptions.Start,
                        WidthRequest = 325
                    }
                };

                return popUpFrame;
            });
        }
        #endregion
    }
}
