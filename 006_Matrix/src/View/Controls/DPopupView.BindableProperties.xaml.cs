/*
 * Declares the bindable properties of a popup control. They cover a tinted backdrop called
 * ShadowField, the popup content, its size and position, its animation, and details about the
 * element that opened it. Six of them act as soon as their value changes. Color, opacity and
 * tap-to-close write straight to ShadowField. PopupTemplate rebuilds the hosted popup inside
 * PopupView and stores it in currentPopup. EnableRelativePosition can clear AccurateAlignment.
 * Sender copies its identifiers into the three Sender string properties. The rest have empty
 * change callbacks, so their values matter only where other code reads them.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TappedEventArgs = Xamarin.Forms.TappedEventArgs;

namespace Matrix.View.Controls
{
    public partial class DPopupView : ContentView
    {
        /// <summary>
        /// Holds the command for taps on the backdrop, together with the parameter declared next.
        /// Its change callback does nothing, so a new value takes effect only when the tap handling
        /// reads it.
        /// </summary>
        public static readonly BindableProperty ShadowFieldTappedCommandProperty = BindableProperty.Create(
            "ShadowFieldTappedCommand",
            typeof(Command),
            typeof(DPopupView),
            default(Command), propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        public static readonly BindableProperty ShadowFieldTappedCommandParameterProperty = BindableProperty.Create(
            "ShadowFieldTappedCommandParameter",
            typeof(object),
            typeof(DPopupView),
            default(object), propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// Holds a collection of commands and defaults to null. Its default binding mode is TwoWay,
        /// so a binding that gives no mode also writes changes back to its source.
        /// </summary>
        public static readonly BindableProperty ShadowFieldTappedCommandsListProperty = BindableProperty.Create(
            "ShadowFieldTappedCommandsList",
            typeof(ObservableCollection<NewCommand>),
            typeof(ReactiveLayout),
            default(ObservableCollection<Matrix.View.Controls.NewCommand>), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });
        /// <summary>
        /// Defaults to black. Xamarin.Forms runs change callbacks only on a real change, so the
        /// default is never copied to ShadowField here; only later assignments repaint it.
        /// </summary>
        public static readonly BindableProperty ShadowFieldColorProperty = BindableProperty.Create(
            "ShadowFieldColor",
            typeof(Color),
            typeof(DPopupView),
            Color.Black, propertyChanged: (bindable, oldValue, newValue) => {
                ((DPopupView)bindable).ShadowField.BackgroundColor = (Color)newValue;
            });
        /// <summary>
        /// Defaults to 0.4. A new value is copied to ShadowField.Opacity, which Xamarin.Forms
        /// clamps to the range 0 to 1.
        /// </summary>
        public static readonly BindableProperty ShadowFieldOpacityProperty = BindableProperty.Create(
            "ShadowFieldOpacity",
            typeof(double),
            typeof(DPopupView),
            0.4, propertyChanged: (bindable, oldValue, newValue) => {
                ((DPopupView)bindable).ShadowField.Opacity = (double)newValue; });

        /// <summary>
        /// Maps directly onto ShadowField.IsEnabled. Setting it to false disables the backdrop, so
        /// it stops reacting to taps.
        /// </summary>
        public static readonly BindableProperty EnableShadowFieldTapToCloseProperty = BindableProperty.Create(
            "EnableShadowFieldTapToClose",
            typeof(bool),
            typeof(DPopupView),
            true, propertyChanged: (bindable, oldValue, newValue) => {
                ((DPopupView)bindable).ShadowField.IsEnabled = (bool)newValue;
            });
        /// <summary>
        /// Accepts either a ControlTemplate or a View and wraps it in a new ContentView. The
        /// wrapper is pinned to the start of both axes, so it sizes to its content.
        /// </summary>
        public static readonly BindableProperty PopupTemplateProperty = BindableProperty.Create(
            "PopupTemplate",
            typeof(object),
            typeof(DPopupView),
            default, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var bind = (DPopupView)bindable;
                // The previous popup is expected at index 1 of PopupView's children. Removing it
                // first means each change of template leaves exactly one hosted popup after the
                // child at index 0.
                if (bind.PopupView.Children.Count > 1)
                    bind.PopupView.Children.RemoveAt(1);
                // The change callback runs after the value is stored, so PopupTemplate already
                // equals newValue. A null value fails the type test and becomes a ContentView with
                // null Content. Any value that is neither a ControlTemplate nor a View throws
                // InvalidCastException in the else branch.
                if (bind.PopupTemplate is ControlTemplate)
                    bind.currentPopup = new ContentView()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        ControlTemplate = (ControlTemplate)newValue
                    };
                else
                    bind.currentPopup = new ContentView()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Content = (Xamarin.Forms.View)newValue
                    };
                // Subscribes to size changes on the new wrapper, so CurrentPopup_SizeChanged can
                // react once the popup's actual size is known.
                bind.currentPopup.SizeChanged += bind.CurrentPopup_SizeChanged;
                bind.PopupView.Children.Add(bind.currentPopup);
            });


       /// <summary>
       /// Stores only the open state. Its change callback does nothing, so showing and hiding
       /// happen where other code reads or sets IsOpen.
       /// </summary>
       public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
           "IsOpen",
           typeof(bool),
           typeof(DPopupView),
           false,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });


        /// <summary>
        /// Defaults to BottomLeft. This is the side of the sender where the popup should appear.
        /// </summary>
        public static readonly BindableProperty RelativePositionProperty = BindableProperty.Create(
            "RelativePosition",
            typeof(RelativePositionEnum),
            typeof(DPopupView),
            RelativePositionEnum.BottomLeft, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        public static readonly BindableProperty EnableRelativePositionProperty = BindableProperty.Create(
            "EnableRelativePosition",
            typeof(bool),
            typeof(DPopupView),
            true, propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Reads the stored property, which is the same as newValue. Turning relative
                // positioning off forces AccurateAlignment to false. Turning it back on does not
                // restore AccurateAlignment.
                var bind = (DPopupView)bindable;
                if (!bind.EnableRelativePosition)
                    bind.AccurateAlignment = false;
            });
        /// <summary>
        /// PopupW, PopupX and PopupY all default to 0. They are plain storage for the popup's width
        /// and position.
        /// </summary>
        public static readonly BindableProperty PopupWProperty = BindableProperty.Create(
            "PopupW",
            typeof(double),
            typeof(DPopupView),
            0.0, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        public static readonly BindableProperty PopupXProperty = BindableProperty.Create(
            "PopupX",
            typeof(double),
            typeof(DPopupView),
            0.0, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        public static readonly BindableProperty PopupYProperty = BindableProperty.Create(
            "PopupY",
            typeof(double),
            typeof(DPopupView),
            0.0, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        /// <summary>
        /// Translation offsets for the popup, both defaulting to 0. Changing them does not move
        /// anything from here.
        /// </summary>
        public static readonly BindableProperty PopupTransXProperty = BindableProperty.Create(
            "PopupTransX",
            typeof(double),
            typeof(DPopupView),
            0.0, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        public static readonly BindableProperty PopupTransYProperty = BindableProperty.Create(
            "PopupTransY",
            typeof(double),
            typeof(DPopupView),
            0.0, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        public static readonly BindableProperty AccurateAlignmentProperty = BindableProperty.Create(
            "AccurateAlignment",
            typeof(bool),
            typeof(DPopupView),
            true, propertyChanged: (bindable, oldValue, newValue) => { });

        /// <summary>
        /// The animation settings default to Fade, 250, CubicInOut, and a starting value of 0.
        /// AnimationSpeed is declared as uint, so its default needs the (uint) cast:
        /// BindableProperty.Create rejects a default value whose type does not match the declared
        /// type.
        /// </summary>
        public static readonly BindableProperty AnimationModeProperty = BindableProperty.Create(
            "AnimationMode",
            typeof(AnimationModeEnum),
            typeof(DPopupView),
            AnimationModeEnum.Fade, propertyChanged: (bindable, oldValue, newValue) => { });
        public static readonly BindableProperty AnimationStartingValueProperty = BindableProperty.Create(
            "AnimationStartingValue",
            typeof(double),
            typeof(DPopupView),
            0.0, propertyChanged: (bindable, oldValue, newValue) => { });
        public static readonly BindableProperty AnimationSpeedProperty = BindableProperty.Create(
            "AnimationSpeed",
            typeof(uint),
            typeof(DPopupView),
            (uint)250, propertyChanged: (bindable, oldValue, newValue) => { });
        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.Create(
            "AnimationEasing",
            typeof(Easing),
            typeof(DPopupView),
            Easing.CubicInOut, propertyChanged: (bindable, oldValue, newValue) => { });

        public static readonly BindableProperty SenderProperty = BindableProperty.Create(
           "Sender",
            typeof(object),
           typeof(DPopupView),
           defaultValue: default, propertyChanged: (bindable, oldValue, newValue) =>
           {
               // Reads the three identifiers through dynamic, so the member lookup happens at run
               // time. With a null Sender the null-conditional operator makes all three null. A
               // sender that lacks StyleId, AutomationId or ClassId throws a
               // RuntimeBinderException.
               var bind = (DPopupView)bindable;

               bind.SenderName = ((dynamic)bind.Sender)?.StyleId;
               bind.SenderAutomationId = ((dynamic)bind.Sender)?.AutomationId;
               bind.SenderClassId = ((dynamic)bind.Sender)?.ClassId;
           });
        /// <summary>
        /// Filled from the sender's StyleId when Sender changes. Like the other Sender fields, it
        /// can also be set directly.
        /// </summary>
        public static readonly BindableProperty SenderNameProperty = BindableProperty.Create(
            "SenderName",
            typeof(string),
            typeof(DPopupView),
            default(string), propertyChanged: (bindable, oldValue, newValue) => { });
        public static readonly BindableProperty SenderAutomationIdProperty = BindableProperty.Create(
            "SenderAutomationId",
            typeof(string),
            typeof(DPopupView),
            defaultValue: default(string), propertyChanged: (bindable, oldValue, newValue) => { });
        public static readonly BindableProperty SenderClassIdProperty = BindableProperty.Create(
            "SenderClassId",
            typeof(string),
            typeof(DPopupView),
            defaultValue: default(string), propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// SenderX and SenderY default to 0. This code never derives them from Sender, so whatever
        /// positions the popup must set them.
        /// </summary>
        public static readonly BindableProperty SenderXProperty = BindableProperty.Create(
            "SenderX",
            typeof(double),
            typeof(DPopupView),
            defaultValue: default(double), propertyChanged: (bindable, oldValue, newValue) => { });
        public static readonly BindableProperty SenderYProperty = BindableProperty.Create(
            "SenderY",
            typeof(double),
            typeof(DPopupView),
            defaultValue: default(double), propertyChanged: (bindable, oldValue, newValue) => { });
    }
}
