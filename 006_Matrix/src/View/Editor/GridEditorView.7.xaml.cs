using Matrix.Shared.Models;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    using Controls.IControls;
    using Dependency;
    using Helpers;
    using Matrix.Helpers.Analytics;
    using Matrix.View.Controls.CustomGrid.Model;
    using Matrix.View.PopUp;
    using Resources;
    using Shared.Facade;
    using Shared.MasterData;
    using Shared.ExtensionMethods;
    using Shared.Helpers;
    using Shared.ViewModels;
    using Syncfusion.SfPopupLayout.XForms;
    using Xamarin.CommunityToolkit.Converters;
    using Xamarin.CommunityToolkit.Markup;
    using Matrix.View.Controls.CustomGrid;
    using Matrix.View.Controls;
    using helpers=Matrix.Helpers;
    using resource = Matrix.Resources.ResourceValues.DynamicCell;
    using Matrix.Helpers.DeleteControl;
    using Matrix.Shared.Enums;
    using Matrix.Shared.Services;
    using Matrix.Shared.XGame.Model;
    using static Rg.Plugins.Popup.Extensions.PopupExtension;
    using Matrix.Helpers.DataCopy;
    using Syncfusion.ListView.XForms;
    using Matrix.View.Controls.IControls.DPrediction;
    using Matrix.View.Controls.Messenger;
    using Matrix.View.Content.ContentCover;
    using Matrix.View.Controls.Xamarin.ColorPicker;
    using Matrix.Extensions;
    using Matrix.View.Controls.Messenger.Model;
    using static Matrix.Shared.Enums.EnumValues;
    using Matrix.View.Controls.Messenger.Classes;
    using Matrix.View.Controls.IControls.Schedule.Models;
    using Matrix.View.Controls.IControls.ScreenShare.Model;
    using Matrix.View.Controls.Messenger.Model.Entity;
    using Syncfusion.XForms.Border;
    using Syncfusion.SfNumericUpDown.XForms;
    using ExtendedControls.ExtCollectionView.XForms;
    using Matrix.XMPP;
    using Matrix.Shared.Models.Tables;
    using static Helpers.FontIcon;
    using Matrix.Shared.Models.Validation;
    using Matrix.Shared.Contract;
    using Plugin.FilePicker;
    using Plugin.FilePicker.Abstractions;
    using Matrix.Shared.ModelBase;
    using Matrix.Shared.XGame.Enum;
    using IEntityBase = Shared.Contract.IEntityBase;
    using Item = Shared.Models.Item;
    using Matrix.Documents.Model;
    using Matrix.Dependency;
    using Matrix.Documents.Models;
    using FontAttributes = Xamarin.Forms.FontAttributes;
    using Matrix.Helpers.GZipTest;
    using System.IO.Compression;
    using ValidationResult = Matrix.Shared.Models.Validation.ValidationResult;
    using Matrix.Files;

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
            // The factory lambda runs each time the template is instantiated, so every popup gets
            // its own frame and content view; sharing one instance across popups would try to
            // parent the same view twice.
            return new DataTemplate(() =>
            {
                // Style and control template are looked up by key in the application resources at
                // instantiation time; if either key is missing the indexer throws, and the casts
                // require the entries to be a Style and a ControlTemplate.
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

                // The negative margin of 10 on the content pulls it outward over the frame's
                // padding, and the fixed width of 325 with Start alignment keeps the editor from
                // stretching to the popup's width.
                return popUpFrame;
            });
        }
        #endregion
    }
}
