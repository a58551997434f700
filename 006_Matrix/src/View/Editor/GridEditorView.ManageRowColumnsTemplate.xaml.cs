/*
 * Builds in code the popup for inserting and deleting grid rows and columns: a horizontal bar of
 * six buttons wrapped in a styled frame. Each button's tap command is bound to a command on the
 * element named CustomGrid, so the grid does the work rather than this view. The insert buttons
 * pass a side string as the command parameter, while the delete buttons set none. The bar stays
 * hidden until the UpButtonsBarPopups element reports InsertButton as its sender. Styles come from
 * FindStaticResource, which searches this view's ancestors before the application, and labels come
 * from TranslateText.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Matrix.Helpers;
using Matrix.View.Controls;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : Controls.DisposableContent
    {
        /// <summary>
        /// Returns the frame typed as object; the button bar inside it is reachable by name only
        /// through the frame's own name scope.
        /// </summary>
        private object LoadManageRowColumnsTemplate()
        {
            // Looked up once and reused as the binding source for all six tap commands, so
            // renaming CustomGrid in the markup would leave every button here unbound.
            var customGrid = FindByName("CustomGrid");

            // The bar starts hidden, and the trigger below is the only place in this code that
            // makes it visible.
            var manageRowColumnsPopup = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                StyleId = "ManageRowColumnsPopup",
                IsVisible = false,

                Triggers =
                {
                    new DataTrigger(typeof(StackLayout))
                    {
                        // Fires when SenderName equals InsertButton; when the value changes to
                        // anything else, the trigger's setter is undone and IsVisible returns to
                        // false.
                        Binding = new Binding("SenderName", source: FindByName("UpButtonsBarPopups")),

                        Value = "InsertButton",

                        Setters =
                        {
                            new Setter { Property = StackLayout.IsVisibleProperty,                     Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("True") }
                        }
                    }
                }
            };

            var frame = new Controls.ThicknedFrame
            {
                Margin = new Thickness(0, 0, 10, 0),
                Style = (Style)FindStaticResource("PopupThicknedFrameBase")
            };

            // A fresh scope attached to the frame registers the bar under the name
            // ManageRowColumnsPopup, so lookups made through the frame's scope can find it by that
            // name.
            var nameScope = new NameScope();
            NameScope.SetNameScope(frame, nameScope);
            ((INameScope)nameScope).RegisterName("ManageRowColumnsPopup", manageRowColumnsPopup);

            #region LEFT
            var left = new ReactiveLayout
            {
                Image = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("Images\\LeftColumn.png"),
                Style = (Style)FindStaticResource("ReactiveSecondarySquaredButton"),

                #region TAP COMMAND

                TapCommandParameter = "Left",

                #endregion

                Text = TranslateText("Left")
            };
            // Left and Right share AddColumnCommand, and only their TapCommandParameter tells the
            // grid which side to insert on; Top and Bottom do the same with AddRowCommand.
            left.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("AddColumnCommand", source: customGrid));
            manageRowColumnsPopup.Children.Add(left);
            #endregion

            #region RIGHT
            var right = new ReactiveLayout
            {
                Image = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("Images\\RightColumn.png"),
                Style = (Style)FindStaticResource("ReactiveSecondarySquaredButton"),

                #region TAP COMMAND

                TapCommandParameter = "Right",

                #endregion

                Text = TranslateText("Right")
            };
            right.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("AddColumnCommand", source: customGrid));
            manageRowColumnsPopup.Children.Add(right);
            #endregion

            #region TOP
            var top = new ReactiveLayout
            {
                Image = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("Images\\UpRow.png"),
                Style = (Style)FindStaticResource("ReactiveSecondarySquaredButton"),

                #region TAP COMMAND

                TapCommandParameter = "Top",

                #endregion

                Text = TranslateText("Up")
            };
            top.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("AddRowCommand", source: customGrid));
            manageRowColumnsPopup.Children.Add(top);
            #endregion

            #region BOTTOM
            var bottom = new ReactiveLayout
            {
                Image = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("Images\\DownRow.png"),
                Style = (Style)FindStaticResource("ReactiveSecondarySquaredButton"),

                #region TAP COMMAND

                TapCommandParameter = "Bottom",

                #endregion

                Text = TranslateText("Down")
            };
            bottom.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("AddRowCommand", source: customGrid));
            manageRowColumnsPopup.Children.Add(bottom);
            #endregion

            #region DELETE COLUMN
            var deleteColumn = new ReactiveLayout
            {
                Image = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("Images\\DeleteColumn.png"),
                Style = (Style)FindStaticResource("ReactiveDeleteSquaredButton"),

                Text = TranslateText("DeleteColumn")
            };

            #region TAP COMMAND

            // Unlike the insert buttons, no TapCommandParameter is set here, so choosing which
            // columns to remove is left entirely to the grid's command.
            deleteColumn.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("RemoveColumnsCommand", source: customGrid));

            #endregion

            manageRowColumnsPopup.Children.Add(deleteColumn);
            #endregion

            #region DELETE ROW
            var deleteRow = new ReactiveLayout
            {
                Image = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("Images\\DeleteRow.png"),
                Style = (Style)FindStaticResource("ReactiveDeleteSquaredButton"),

                Text = TranslateText("DeleteRow")
            };

            #region TAP COMMAND

            deleteRow.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("RemoveRowsCommand", source: customGrid));

            #endregion

            manageRowColumnsPopup.Children.Add(deleteRow);
            #endregion

            // The bar is assigned after all six children are added; their add order (left, right,
            // top, bottom, delete column, delete row) is their left-to-right order in the
            // horizontal bar.
            frame.ContentTemplate = manageRowColumnsPopup;

            return frame;
        }

        /// <summary>
        /// Walks from this view up the Parent chain and returns the first match, so a key defined
        /// nearer the view shadows the same key higher up. Only when no ancestor defines it does it
        /// read the application's dictionary, using the indexer rather than TryGetValue.
        /// </summary>
        private object FindStaticResource(string key)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visualElement && visualElement.Resources != null && visualElement.Resources.TryGetValue(key, out object value))
                    return value;
            }

            return Application.Current.Resources[key];
        }

        private static string TranslateText(string key)
        {
            // Calls the markup extension directly with the key as its Text, passing no service
            // provider, and casts the result to string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
