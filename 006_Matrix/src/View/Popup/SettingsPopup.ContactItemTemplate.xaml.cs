/*
 * Builds the row template for the contact list in the settings popup. CreateContactItemTemplate
 * returns a DataTemplate whose factory builds a white-bordered four-column row for each item:
 * profile image, name, edit button and delete button. Image and name bind to the item itself. The
 * two commands bind to the BindingContext of the element named UserSettingsPage and get the item
 * as their parameter. Styles, colours and the image converter come from
 * FindContactTemplateResource, which looks in the popup's resources before the application's.
 */
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        #region IView

        #endregion

        /// <summary>
        /// Builds the item template of the contact list: profile image, name,
        /// and the buttons to edit and delete the contact.
        /// </summary>
        private DataTemplate CreateContactItemTemplate()
        {
            // The lambda runs once for each realised row, so each row gets its own controls,
            // resource lookups and FindByName call.
            return new DataTemplate(() =>
            {
                var border = new SfBorder();
                border.SetValue(SfBorder.BackgroundColorProperty, Color.White);
                border.SetValue(SfBorder.BorderWidthProperty, 0d);
                border.SetValue(SfBorder.CornerRadiusProperty, new Thickness(0, 15, 15, 0));

                var grid = new Grid { Padding = new Thickness(5) };
                // Columns are image (auto), name (takes the remaining width so long names wrap),
                // edit (auto) and delete (auto). The Grid.SetColumn calls below depend on this
                // order, and the image stays in column 0 by default.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var imageFrame = new Frame
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start
                };
                imageFrame.Style = (Style)FindContactTemplateResource("ListsWebsiteImageStyle");
                imageFrame.VerticalOptions = LayoutOptions.Center;

                var image = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The converter gets the bound ContactImagePath along with the parameter
                // "Contacts".
                image.SetBinding(Image.SourceProperty, new Binding("ContactImagePath",
                    converter: (IValueConverter)FindContactTemplateResource("GetProfileImageConverter"),
                    converterParameter: "Contacts"));
                image.VerticalOptions = LayoutOptions.Center;
                imageFrame.Content = image;
                grid.Children.Add(imageFrame);

                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.Style = (Style)FindContactTemplateResource("TextStyleLight");
                nameLabel.VerticalOptions = LayoutOptions.Center;
                var nameSpan = new Span();
                nameSpan.SetBinding(Span.TextProperty, new Binding("ContactName"));
                var formattedName = new FormattedString();
                formattedName.Spans.Add(nameSpan);
                nameLabel.FormattedText = formattedName;
                grid.Children.Add(nameLabel);

                // The row's own BindingContext is the contact, so the page-level commands need
                // this element as an explicit binding source.
                object userSettingsPage = FindByName("UserSettingsPage");

                var editButton = new ReactiveLayout { StyleId = "ListEditContactButton" };
                Grid.SetColumn(editButton, 2);
                editButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\EditMini.png"));
                editButton.SetValue(ReactiveLayout.ItemsSpacingProperty, 5d);
                editButton.Style = (Style)FindContactTemplateResource("ReactiveMiniRoundButton");
                // The path goes through the source element's BindingContext, so the command is
                // read from that element's view model rather than from the contact.
                editButton.SetBinding(ReactiveLayout.TapCommandProperty,
                    new Binding("BindingContext.EditContactCommand", source: userSettingsPage));
                // The "." path binds the whole contact object, so the command receives the row's
                // item.
                editButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, new Binding("."));
                // Unlike the delete button, the edit button also raises this popup's Tapped
                // handler besides its bound command.
                editButton.Tapped += ListEditContactButton_Tapped;
                editButton.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(editButton);

                var deleteButton = new ReactiveLayout();
                Grid.SetColumn(deleteButton, 3);
                // The delete button fills and outlines with RedColor, which sets it apart from the
                // edit button that uses only the shared style.
                deleteButton.FillingColor = (Color)FindContactTemplateResource("RedColor");
                deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
                deleteButton.SetValue(ReactiveLayout.ItemsSpacingProperty, 5d);
                deleteButton.MouseOverBorderColor = (Color)FindContactTemplateResource("RedColor");
                deleteButton.Style = (Style)FindContactTemplateResource("ReactiveMiniRoundButton");
                deleteButton.SetBinding(ReactiveLayout.TapCommandProperty,
                    new Binding("BindingContext.DeleteContactCommand", source: userSettingsPage));
                deleteButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, new Binding("."));
                deleteButton.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(deleteButton);

                border.Content = grid;
                return border;
            });
        }

        private object FindContactTemplateResource(string key)
        {
            // A resource defined on this popup overrides an application resource with the same
            // key.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            // The ResourceDictionary indexer throws if the key is missing here too. The callers'
            // casts to Style, IValueConverter or Color also fail if the stored value has another
            // type.
            return Application.Current.Resources[key];
        }
    }
}
