/*
 * A Xamarin.Forms grid row that shows a bullet label beside a text label. The bullet sits in an
 * auto-sized left column and the text fills the star-sized right column. Bullet and Text reach the
 * labels through bindings to the control itself, while TextStyle is copied to both labels by its
 * change callback.
 */
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class BulletedListItem : Grid
    {
        public static readonly BindableProperty BulletProperty = BindableProperty.Create(nameof(Bullet), typeof(string), typeof(BulletedListItem), string.Empty, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {

        });
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BulletedListItem), string.Empty, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {

        });
        /// <summary>
        /// The cast uses `as`, so a null or non-Style value clears the style on both labels. The
        /// labels already exist because the constructor creates them.
        /// </summary>
        public static readonly BindableProperty TextStyleProperty = BindableProperty.Create(nameof(TextStyle), typeof(Style), typeof(BulletedListItem), propertyChanged: (bindable, oldValue, newValue) => {
            var listItem = (BulletedListItem)bindable;
            listItem.bulletLabel.Style = newValue as Style;
            listItem.textLabel.Style = newValue as Style;
        });

        public string Bullet
        {
            get => (string)GetValue(BulletProperty);
            set => SetValue(BulletProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Style TextStyle
        {
            get => (Style)GetValue(TextStyleProperty);
            set => SetValue(TextStyleProperty, value);
        }

        Label bulletLabel { get; set; }
        Label textLabel { get; set; }

        public BulletedListItem()
        {
            VerticalOptions = LayoutOptions.Start;

            // There is one Auto row, so the row height follows the taller of the two labels.
            RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            // The star column takes all the width the bullet column leaves.
            ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            bulletLabel = new Label { Text = Bullet, Style = TextStyle, VerticalOptions = LayoutOptions.Start };

            textLabel = new Label { Text = Text, Style = TextStyle, VerticalOptions = LayoutOptions.Center };

            // With this control as its own BindingContext, the "Bullet" and "Text" paths below
            // resolve to this control's properties, so setting either property updates its label.
            BindingContext = this;

            bulletLabel.SetBinding(Label.TextProperty, "Bullet");

            textLabel.SetBinding(Label.TextProperty, "Text");

            // The bullet goes in column 0 and the text in column 1, both in row 0.
            Children.Add(bulletLabel, 0, 0);
            Children.Add(textLabel, 1, 0);
        }
    }
}
