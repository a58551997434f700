/*
 * Builds a data template for a popup of a special cell's other options: a styled frame bound to
 * the grid working area's current cell design provider, holding a 275-wide content view whose
 * layout comes from a control template resource.
 */
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using System.ComponentModel;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
        private DataTemplate CreateSpecialCellOtherOptionsPopupTemplate()
        {
            // The factory runs on each instantiation, so every popup gets its own frame and
            // content view.
            return new DataTemplate(() =>
            {
                var frame = new ThicknedFrame();
                frame.SetBinding(BindingContextProperty,
                    new Binding("BindingContext.CurrentCellDesignProvider", source: this.FindByName<Element>("GridWorkingArea")));
                frame.Style = (Style)FindTemplateResource("PopupThicknedFrameBase");

                var otherOptions = new ContentView();
                // ClassId is taken from the templated parent through a template binding.
                otherOptions.SetBinding(ClassIdProperty, new TemplateBinding("ClassId"));
                otherOptions.ControlTemplate = (ControlTemplate)FindTemplateResource("SpecialCellOtherOptionsTemplate");
                otherOptions.WidthRequest = 275d;

                frame.SetValue(ThicknedFrame.ContentTemplateProperty, otherOptions);
                return frame;
            });
        }
    }
}
