/*
 * Declares the bindable properties of DInputLayout, a ContentView built from a header, an input
 * box, hint and error labels, and a border or underline. Most properties have a propertyChanged
 * callback that casts the bindable to DInputLayout and copies the new value onto one named child
 * element, so XAML or a binding can style each part from the outside. A few callbacks do more:
 * BoxTemplate swaps the input view and then calls SetBoxContent, ContainerType shows or hides the
 * underline, and HasErrors calls SetLayoutAspect. Properties such as InputCheck, MinLenght,
 * IsEmpty, TextToCompare and TextBindingPathString have empty callbacks, so setting them only
 * stores the value on the control.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls;

public partial class DInputLayout : ContentView
{
    /// <summary>
    /// The header slot accepts any View, and a null value clears CustomHeader's content. A
    /// propertyChanged callback runs only when the value actually changes, so the null default is
    /// never applied when the control is constructed.
    /// </summary>
    public static readonly BindableProperty CustomHeaderTemplateProperty = BindableProperty.Create("CustomHeaderTemplate", typeof(Xamarin.Forms.View), typeof(DInputLayout), null, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.CustomHeader.Content = (Xamarin.Forms.View)newValue;
        });

    /// <summary>
    /// BoxTemplate is the view placed inside Box. It defaults to null, and like the header it is
    /// applied only on a change.
    /// </summary>
    public static readonly BindableProperty BoxTemplateProperty = BindableProperty.Create("BoxTemplate", typeof(Xamarin.Forms.View), typeof(DInputLayout), null, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            // Box.Content is assigned before SetBoxContent runs, so that method works on the new
            // view. Reversing the two lines would leave it working on whatever Box held before.
            control.Box.Content = (Xamarin.Forms.View)newValue;
            control.SetBoxContent();
        });

    /// <summary>
    /// The default is Vertical and only affects the HeaderOrientation stack. For example,
    /// Horizontal puts the header's children in a row instead of a column.
    /// </summary>
    public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(DInputLayout), StackOrientation.Vertical, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.HeaderOrientation.Orientation = (StackOrientation)newValue;
        });

    /// <summary>
    /// HeaderImageSource, HeaderImageStyle, Title and TitleStyle are declared TwoWay, unlike the
    /// other properties. Their callbacks still only push the value into the header elements.
    /// </summary>
    public static readonly BindableProperty HeaderImageSourceProperty = BindableProperty.Create("HeaderImageSource", typeof(ImageSource), typeof(DInputLayout), null, BindingMode.TwoWay, null,
        (BindableObject bindable, object value, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.HeaderImg.Source = (ImageSource)newValue;
        });

    public static readonly BindableProperty HeaderImageStyleProperty = BindableProperty.Create("HeaderImageStyle", typeof(Style), typeof(DInputLayout), null, BindingMode.TwoWay, null,
        (BindableObject bindable, object value, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.HeaderImg.Style = (Style)newValue;
        });

    /// <summary>
    /// Title defaults to string.Empty. A null value still passes the cast and reaches
    /// HeaderTxt.Text as null.
    /// </summary>
    public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(DInputLayout), string.Empty, BindingMode.TwoWay, null,
        (BindableObject bindable, object value, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.HeaderTxt.Text = (string)newValue;
        });

    public static readonly BindableProperty TitleStyleProperty = BindableProperty.Create("TitleStyle", typeof(Style), typeof(DInputLayout), null, BindingMode.TwoWay, null,
        (BindableObject bindable, object value, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.HeaderTxt.Style = (Style)newValue;
        });

    public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create("ContainerType", typeof(ContainerTypeEnum), typeof(DInputLayout), ContainerTypeEnum.Outlined, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;

            // The callback reads control.ContainerType instead of newValue. Each case is tested on
            // its own: Outlined hides UnderlineBox, Underlined shows it, and any other enum value
            // leaves the visibility as it was. Because the Outlined default never triggers the
            // callback, the underline's starting visibility comes from the element itself.
            if (control.ContainerType == ContainerTypeEnum.Outlined)
            {
                control.UnderlineBox.IsVisible = false;
            }

            if (control.ContainerType == ContainerTypeEnum.Underlined)
            {
                control.UnderlineBox.IsVisible = true;
            }
        });

    public static readonly BindableProperty ContainerColorProperty = BindableProperty.Create("ContainerColor", typeof(Color), typeof(DInputLayout), Color.Gray, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            // One color feeds both the border outline and the underline's background, so switching
            // ContainerType keeps the same color on screen.
            control.TextboxBorder.BorderColor = (Color)newValue;
            control.UnderlineBox.BackgroundColor = (Color)newValue;
        });

    /// <summary>
    /// The callbacks for ContainerErrorColor and ContainerFocusedColor are empty. A new value
    /// changes nothing visible when it is set; it is only stored on the control. The error default
    /// matches ErrorTextColor's default.
    /// </summary>
    public static readonly BindableProperty ContainerErrorColorProperty = BindableProperty.Create("ContainerErrorColor", typeof(Color), typeof(DInputLayout), Color.FromHex("#ff3300"), BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
        });

    public static readonly BindableProperty ContainerFocusedColorProperty = BindableProperty.Create("ContainerFocusedColor", typeof(Color), typeof(DInputLayout), Color.FromHex("#1E90FF"), BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
        });

    public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(int), typeof(DInputLayout), 1, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            // The same number sets the stroke width and the HeightRequest. For example, a value of
            // 2 gives BorderWidth 2 and HeightRequest 2, and the default of 1 gives 1 for both.
            control.TextboxBorder.BorderWidth = (int)newValue;
            control.TextboxBorder.HeightRequest = (int)newValue;
        });

    public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(float), typeof(DInputLayout), 3f, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            // BorderRadius is declared as float with a default of 3f, so the unboxing cast expects
            // a float value.
            control.TextboxBorder.CornerRadius = (float)newValue;
        });

    public static readonly BindableProperty HintTextProperty = BindableProperty.Create("HintText", typeof(string), typeof(DInputLayout), string.Empty, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            // HintText, HintTextColor and HintTextStyle each drive one property of HintLabel,
            // independently of the others.
            control.HintLabel.Text = (string)newValue;
        });

    public static readonly BindableProperty HintTextColorProperty = BindableProperty.Create("HintTextColor", typeof(Color), typeof(DInputLayout), Color.Gray, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.HintLabel.TextColor = (Color)newValue;
        });

    public static readonly BindableProperty HintTextStyleProperty = BindableProperty.Create("HintTextStyle", typeof(Style), typeof(DInputLayout), null, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.HintLabel.Style = (Style)newValue;
        });

    public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create("ErrorText", typeof(string), typeof(DInputLayout), string.Empty, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            // ErrorText defaults to empty. The callback only sets ErrorLabel's text and does not
            // change its visibility.
            control.ErrorLabel.Text = (string)newValue;
        });

    public static readonly BindableProperty ErrorTextColorProperty = BindableProperty.Create("ErrorTextColor", typeof(Color), typeof(DInputLayout), Color.FromHex("#ff3300"), BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.ErrorLabel.TextColor = (Color)newValue;
        });

    public static readonly BindableProperty ErrorTextStyleProperty = BindableProperty.Create("ErrorTextStyle", typeof(Style), typeof(DInputLayout), null, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            control.ErrorLabel.Style = (Style)newValue;
        });

    /// <summary>
    /// InputCheck defaults to None and MinLenght to 0. With empty callbacks, a change to either one
    /// does not re-run any layout update here.
    /// </summary>
    public static readonly BindableProperty InputCheckProperty = BindableProperty.Create("InputCheck", typeof(InputCheckEnum), typeof(DInputLayout), InputCheckEnum.None, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
        }
    );

    public static readonly BindableProperty MinLenghtProperty = BindableProperty.Create("MinLenght", typeof(int), typeof(DInputLayout), 0, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
        }
    );

    public static readonly BindableProperty HasErrorsProperty = BindableProperty.Create("HasErrors", typeof(bool), typeof(DInputLayout), default(bool), BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
            var control = (DInputLayout)bindable;
            // HasErrors is the only flag in this file whose change calls SetLayoutAspect, and it
            // does so for both false to true and true to false.
            control.SetLayoutAspect();
        });

    /// <summary>
    /// IsEmpty, IsShortLenght, IsInvalidInput and IsDifferentText all default to false and have
    /// empty callbacks, so they hold state without touching the view.
    /// </summary>
    public static readonly BindableProperty IsEmptyProperty = BindableProperty.Create("IsEmpty", typeof(bool), typeof(DInputLayout), false, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
        });

    public static readonly BindableProperty IsShortLenghtProperty = BindableProperty.Create("IsShortLenght", typeof(bool), typeof(DInputLayout), false, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
        });

    public static readonly BindableProperty IsInvalidInputProperty = BindableProperty.Create("IsInvalidInput", typeof(bool), typeof(DInputLayout), false, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
        });

    /// <summary>
    /// TextToCompare and TextBindingPathString default to empty strings, and setting them has no
    /// immediate effect on the view.
    /// </summary>
    public static readonly BindableProperty TextToCompareProperty = BindableProperty.Create("TextToCompare", typeof(string), typeof(DInputLayout), string.Empty, BindingMode.OneWay, null,
        (BindableObject bindable, object oldValue, object newValue) =>
        {
        });

    public static readonly BindableProperty IsDifferentTextProperty = BindableProperty.Create("IsDifferentText", typeof(bool), typeof(DInputLayout), false, BindingMode.OneWay, null,
       (BindableObject bindable, object oldValue, object newValue) =>
       {
       });

    public static readonly BindableProperty TextBindingPathStringProperty = BindableProperty.Create("TextBindingPathString", typeof(string), typeof(DInputLayout), string.Empty, BindingMode.OneWay, null,
      (BindableObject bindable, object oldValue, object newValue) =>
      {
      });

    /// <summary>
    /// These delegate types describe handler signatures for a text change and for the box content
    /// being loaded, with the TextChangedEventArgs and EventArgs parameters.
    /// </summary>
    public delegate void TextChangedDelegate(object sender, TextChangedEventArgs e);
    public delegate void BoxContentLoadedDelegate(object sender, EventArgs e);
}
