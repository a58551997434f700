/*
 * Implements a numeric stepper: a frame holding a value label, decrement and increment buttons,
 * and a tips picker that is kept in step with the same Value. Each bindable property with a
 * callback pushes its new value into one of these child controls. The constructor copies the
 * defaults in once, because callbacks run only on change. A button press computes Value plus or
 * minus StepValue into Result, clamps or wraps it against Minimum and Maximum, then assigns Value.
 * Assigning Value refreshes the label and picker selection and raises ValueChanged; picking a tip
 * sets Value directly.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Utility.Events;

namespace Matrix.View.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DStepper : ThicknedFrame
    {
        #region Properties

        #region Bindable properties

        /// <summary>
        /// Unlike the tips-list and button properties, this and the next two have no
        /// property-changed callback, so setting them only stores the value; nothing in this class
        /// reads them.
        /// </summary>
        public static readonly BindableProperty IsEditableProperty = BindableProperty.Create("IsEditable", typeof(bool), typeof(DStepper), false, BindingMode.OneWay);
        public bool IsEditable
        {
            set { SetValue(IsEditableProperty, value); }
            get { return (bool)GetValue(IsEditableProperty); }
        }

        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(DStepper), false, BindingMode.OneWay);
        public bool IsFocused
        {
            set { SetValue(IsFocusedProperty, value); }
            get { return (bool)GetValue(IsFocusedProperty); }
        }

        public static readonly BindableProperty ContainerFocusedColorProperty = BindableProperty.Create("ContainerFocusedColor", typeof(Color), typeof(DStepper), Color.FromHex("#1e90ff"), BindingMode.OneWay);
        public Color ContainerFocusedColor
        {
            set { SetValue(ContainerFocusedColorProperty, value); }
            get { return (Color)GetValue(ContainerFocusedColorProperty); }
        }

        /// <summary>
        /// Defaults to true; the callback toggles the picker's visibility, and the constructor
        /// applies the default itself since no callback runs for it.
        /// </summary>
        public static readonly BindableProperty EnableTipsListProperty = BindableProperty.Create("EnableTipsList", typeof(bool), typeof(DStepper), true, BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.tipsList.IsVisible = (bool)newValue;
        });
        public bool EnableTipsList
        {
            set { SetValue(EnableTipsListProperty, value); }
            get { return (bool)GetValue(EnableTipsListProperty); }
        }
        /// <summary>
        /// The list is handed to the picker unchanged and the class keeps no copy; the callback
        /// fires only when a different list instance is assigned, so mutating the same list does
        /// not pass through here.
        /// </summary>
        public static readonly BindableProperty TipsListItemsSourceProperty = BindableProperty.Create("TipsListItemsSource", typeof(System.Collections.IList), typeof(DStepper), null, BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.tipsList.ItemsSource = (System.Collections.IList)newValue;
        });
        public System.Collections.IList TipsListItemsSource
        {
            set { SetValue(TipsListItemsSourceProperty, value); }
            get { return (System.Collections.IList)GetValue(TipsListItemsSourceProperty); }
        }
        /// <summary>
        /// The default is borrowed from the picker's own StepValue default, so the constructor's
        /// copy leaves the picker as it was until a different value is set. This step shapes only
        /// the picker; the buttons use StepValue.
        /// </summary>
        public static readonly BindableProperty TipsListStepValueProperty = BindableProperty.Create("TipsListStepValue", typeof(float), typeof(DStepper), NumbersPicker.StepValueProperty.DefaultValue, BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.tipsList.StepValue = (float)newValue;
        });
        public float TipsListStepValue
        {
            set { SetValue(TipsListStepValueProperty, value); }
            get { return (float)GetValue(TipsListStepValueProperty); }
        }
        /// <summary>
        /// Likewise defaults to the picker's own Digits default and is forwarded only to the
        /// picker.
        /// </summary>
        public static readonly BindableProperty TipsListDigitsProperty = BindableProperty.Create("TipsListDigits", typeof(int), typeof(DStepper), NumbersPicker.DigitsProperty.DefaultValue, BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.tipsList.Digits = (int)newValue;
        });
        public int TipsListDigits
        {
            set { SetValue(TipsListDigitsProperty, value); }
            get { return (int)GetValue(TipsListDigitsProperty); }
        }
        /// <summary>
        /// Two-way, so presses and tip picks flow back to a bound source. The callback runs only
        /// when the number actually changes, so setting SelectedItem, which may raise
        /// SelectedIndexChanged and assign the same Value again, does not loop. Order: label text,
        /// then picker selection, then ValueChanged. The text uses float.ToString with the current
        /// culture, so 2.5 may show as 2,5.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(float), typeof(DStepper), default(float), BindingMode.TwoWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper dStepper = (DStepper)bindable;
            dStepper.valueTxt.Text = newValue.ToString();
            dStepper.tipsList.SelectedItem = newValue;
            dStepper.OnValuePropertyChanged((float)oldValue, (float)newValue);
        });
        public float Value
        {
            set { SetValue(ValueProperty, value); }
            get { return (float)GetValue(ValueProperty); }
        }
        /// <summary>
        /// Bounds the buttons through the check in DecrementButton_Pressed and is also forwarded to
        /// the picker; changing it does not re-clamp the current Value.
        /// </summary>
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create("Minimum", typeof(float), typeof(DStepper), default(float), BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.tipsList.Minimum = (float)newValue;
        });
        public float Minimum
        {
            set { SetValue(MinimumProperty, value); }
            get { return (float)GetValue(MinimumProperty); }
        }
        /// <summary>
        /// Default 9 with Minimum 0 gives a 0 to 9 range; as with Minimum, a new bound does not
        /// re-clamp the current Value.
        /// </summary>
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create("Maximum", typeof(float), typeof(DStepper), 9f, BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.tipsList.Maximum = (float)newValue;
        });
        public float Maximum
        {
            set { SetValue(MaximumProperty, value); }
            get { return (float)GetValue(MaximumProperty); }
        }
        /// <summary>
        /// Read only at press time, so a change applies from the next press; it does not affect the
        /// picker, which uses TipsListStepValue.
        /// </summary>
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create("StepValue", typeof(float), typeof(DStepper), 1f, BindingMode.OneWay);
        public float StepValue
        {
            set { SetValue(StepValueProperty, value); }
            get { return (float)GetValue(StepValueProperty); }
        }
        /// <summary>
        /// When true, stepping past one bound jumps to the opposite bound instead of stopping at
        /// the crossed one.
        /// </summary>
        public static readonly BindableProperty AutoreverseProperty = BindableProperty.Create("Autoreverse", typeof(bool), typeof(DStepper), default(bool), BindingMode.OneWay);
        public bool Autoreverse
        {
            set { SetValue(AutoreverseProperty, value); }
            get { return (bool)GetValue(AutoreverseProperty); }
        }
        /// <summary>
        /// The image and style callbacks assign whatever arrives, including null.
        /// </summary>
        public static readonly BindableProperty DecrementButtonImageProperty = BindableProperty.Create("DecrementButtonImage", typeof(ImageSource), typeof(DStepper), default(ImageSource), BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.decrementButton.Image = (ImageSource)newValue;
        });
        public ImageSource DecrementButtonImage
        {
            set { SetValue(DecrementButtonImageProperty, value); }
            get { return (ImageSource)GetValue(DecrementButtonImageProperty); }
        }
        public static readonly BindableProperty DecrementButtonStyleProperty = BindableProperty.Create("DecrementButtonStyle", typeof(Style), typeof(DStepper), default(Style), BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.decrementButton.Style = (Style)newValue;
        });
        public Style DecrementButtonStyle
        {
            set { SetValue(DecrementButtonStyleProperty, value); }
            get { return (Style)GetValue(DecrementButtonStyleProperty); }
        }
        public static readonly BindableProperty IncrementButtonImageProperty = BindableProperty.Create("IncrementButtonImage", typeof(ImageSource), typeof(DStepper), default(ImageSource), BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.incrementButton.Image = (ImageSource)newValue;
        });
        public ImageSource IncrementButtonImage
        {
            set { SetValue(IncrementButtonImageProperty, value); }
            get { return (ImageSource)GetValue(IncrementButtonImageProperty); }
        }
        public static readonly BindableProperty IncrementButtonStyleProperty = BindableProperty.Create("IncrementButtonStyle", typeof(Style), typeof(DStepper), default(Style), BindingMode.OneWay, null, (BindableObject bindable, object oldValue, object newValue) =>
        {
            DStepper _this = (DStepper)bindable;
            _this.incrementButton.Style = (Style)newValue;
        });
        public Style IncrementButtonStyle
        {
            set { SetValue(IncrementButtonStyleProperty, value); }
            get { return (Style)GetValue(IncrementButtonStyleProperty); }
        }

        #endregion Bindable properties

        /// <summary>
        /// Scratch holder for the unclamped step result, written and read within one press handler;
        /// starts at Value's default of 0.
        /// </summary>
        private float Result { set; get; } = (float)ValueProperty.DefaultValue;
        /// <summary>
        /// Step events are raised with null EventArgs, so handlers must not dereference e.
        /// </summary>
        public delegate void StepDelegate(object sender, System.EventArgs e);
        public event StepDelegate Decreased;
        public event StepDelegate Increased;
        public event StepDelegate DecrementButtonClicked;
        public event StepDelegate IncrementButtonClicked;
        /// <summary>
        /// Raised from the Value callback, so only when Value actually changes, whether by button,
        /// tip, binding or code.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<float>> ValueChanged;
        public delegate void StepFocusDelegate(object sender, FocusEventArgs e);
        public event StepDelegate Focused;
        public event StepDelegate Unfocused;
        #endregion Properties

        #region Ctor

        public DStepper()
        {
            InitializeComponent();
            tipsList.SelectedIndexChanged += tipsList_SelectedIndexChanged;
            decrementButton.Pressed += DecrementButton_Pressed;
            incrementButton.Pressed += IncrementButton_Pressed;
            // Defaults are copied by hand because property-changed callbacks fire only on change
            // and so never deliver default values to the child controls.
            tipsList.IsVisible = EnableTipsList;
            tipsList.StepValue = TipsListStepValue;
            tipsList.Digits = TipsListDigits;
            tipsList.Minimum = Minimum;
            tipsList.Maximum = Maximum;
            decrementButton.Image = DecrementButtonImage;
            // Null is skipped here so a style already set on the button in XAML is not cleared by
            // the null default; the callbacks have no such guard.
            if (DecrementButtonStyle != null) decrementButton.Style = DecrementButtonStyle;
            incrementButton.Image = IncrementButtonImage;
            if (IncrementButtonStyle != null) incrementButton.Style = IncrementButtonStyle;
        }

        #endregion Ctor


        #region Methods

        public void ManageItemsPosition()
        {
        }
        #endregion Methods


        #region Event handlers

        void tipsList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Picking a tip bypasses the Minimum/Maximum clamp used by the buttons; the picker's
            // own Minimum and Maximum are what bound it. The cast requires SelectedItem to be a
            // boxed float; a null selection is ignored, and another numeric type throws here.
            if (tipsList.SelectedItem == null) return;
            Value = (float)tipsList.SelectedItem;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            _ = Parent;
        }
        /// <summary>
        /// The sender is the stepper itself, not the child control that caused the change.
        /// </summary>
        void OnValuePropertyChanged(float oldValue, float newValue)
        {
            this.ValueChanged?.Invoke(this, new PropertyValueChangedEventArgs<float>(oldValue, newValue));
        }
        /// <summary>
        /// Event order: DecrementButtonClicked before any change, then ValueChanged during the
        /// Value assignment if the number differs, then Decreased last. With Minimum 0, Maximum 9
        /// and StepValue 1, Value 0 gives Result -1, so Value becomes 9 with Autoreverse or stays 0
        /// without. In that last case ValueChanged is not raised, but Decreased still is.
        /// </summary>
        private void DecrementButton_Pressed(object sender, System.EventArgs e)
        {
            this.DecrementButtonClicked?.Invoke(this, null);
            Result = Value - StepValue;
            // Overshoot snaps to a bound rather than keeping the remainder: Value 0.5 with step 1
            // gives -0.5, which lands on Minimum 0.
            if (Result < Minimum)
                Value = Autoreverse ? Maximum : Minimum;
            else
                Value = Result;
            this.Decreased?.Invoke(this, null);
        }
        /// <summary>
        /// Mirror of the decrement path: Value 9 with Maximum 9 and step 1 gives Result 10, which
        /// wraps to Minimum with Autoreverse or stays 9 without; Increased is raised either way.
        /// </summary>
        private void IncrementButton_Pressed(object sender, System.EventArgs e)
        {
            this.IncrementButtonClicked?.Invoke(this, null);
            Result = Value + StepValue;
            // Equality with Maximum is accepted, so Value 8 plus step 1 reaches 9 exactly rather
            // than wrapping.
            if (Result > Maximum)
                Value = Autoreverse ? Minimum : Maximum;
            else
                Value = Result;
            this.Increased?.Invoke(this, null);
        }


        #endregion Event handlers
    }
}
