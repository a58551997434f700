/*
 * Closes this popup page and builds a list item template that shows each bound item's Name in a
 * centered label inside a thin bordered frame.
 */
using System;
using Matrix.Resources;
using System.Threading.Tasks;
using Autofac;
using Matrix.Helpers;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Border;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpToStructureEditorView : PopupPage, Matrix.Shared.Interfaces.IView
    {
        public void ExitView()
        {
            // The removal runs on a background task that is not awaited, so ExitView returns
            // before the popup is gone.
            Task.Run(async () => { await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this); });
        }

        private DataTemplate CreateNameItemTemplate()
        {
            // The factory runs once per item, giving each item its own label and border.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The "Name" path is resolved against each item's binding context.
                label.SetBinding(Label.TextProperty, "Name");

                return new SfBorder
                {
                    BorderWidth = 1d,
                    CornerRadius = new Thickness(2d),
                    Content = label
                };
            });
        }
    }
}
