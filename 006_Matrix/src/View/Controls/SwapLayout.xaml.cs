/*
 * Hosts two alternative views, a main one and a branch one, and shows only one at a time,
 * switching between them with fades. The two visibility flags drive the switching: setting either
 * to true runs the swap routine. That routine shows that side, hides the other and resets the
 * other flag to false, so the next true is a real change. In Auto mode each size change compares
 * the width or height with SwappingSize and picks a side. In command mode SwapContentsCommand
 * toggles or picks a side and records which control invoked it. Events are raised before and after
 * each swap.
 */
using System;


using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwapLayout : ContentView
    {
        #region Bindable Properties

        // MainContentTemplate Property
        public static readonly BindableProperty MainContentTemplateProperty = BindableProperty.Create("MainContentTemplate", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(SwapLayout), defaultValue: default(Xamarin.Forms.View), defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: MainContentTemplatePropertyChanged);

        /// <summary>
        /// Copied into BranchContent.Content whenever it changes; while it is null, a swap to the
        /// branch does nothing.
        /// </summary>
        public static readonly BindableProperty BranchContentTemplateProperty = BindableProperty.Create("BranchContentTemplate", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(SwapLayout), defaultValue: default(Xamarin.Forms.View), defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: BranchContentTemplatePropertyChanged);

        // IsMainContentVisible Property
        public static readonly BindableProperty IsMainContentVisibleProperty = BindableProperty.Create("IsMainContentVisible", returnType: typeof(bool), declaringType: typeof(SwapLayout), defaultValue: true, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: IsMainContentVisiblePropertyChanged);

        //IsBranchContentVisible Property
        public static readonly BindableProperty IsBranchContentVisibleProperty = BindableProperty.Create("IsBranchContentVisible", returnType: typeof(bool), declaringType: typeof(SwapLayout), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: IsPushContentViewVisiblePropertyChanged);

        //AnimationSpeed
        public static readonly BindableProperty AnimationSpeedProperty = BindableProperty.Create("AnimationSpeed", returnType: typeof(uint), declaringType: typeof(SwapLayout), defaultValue: (uint)100, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: AnimationSpeedPropertyChanged);

        //AnimationEasing
        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.Create("AnimationEasing", returnType: typeof(Easing), declaringType: typeof(SwapLayout), defaultValue: Easing.Linear, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: AnimationEasingPropertyChanged);


        // CanSwap Property
        public static readonly BindableProperty CanSwapProperty = BindableProperty.Create("CanSwap", returnType: typeof(bool), declaringType: typeof(SwapLayout), defaultValue: true, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: CanSwapPropertyChanged);

        // SwappingSize Property
        public static readonly BindableProperty SwappingSizeProperty = BindableProperty.Create("SwappingSize", returnType: typeof(double), declaringType: typeof(SwapLayout), defaultValue: 0.0, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: SwappingSizePropertyChanged);

        // IsInSwappingRange Property
        public static readonly BindableProperty IsInSwappingRangeProperty = BindableProperty.Create("IsInSwappingRange", returnType: typeof(bool), declaringType: typeof(SwapLayout), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: IsInSwappingRangePropertyChanged);

        // SenderName Property
        public static readonly BindableProperty SenderNameProperty = BindableProperty.Create("SenderName", returnType: typeof(string), declaringType: typeof(SwapLayout), defaultValue: null, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: SenderNamePropertyChanged);

        // SenderAutomationId Property
        public static readonly BindableProperty SenderAutomationIdProperty = BindableProperty.Create("SenderAutomationId", returnType: typeof(string), declaringType: typeof(SwapLayout), defaultValue: default(string), defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: SenderAutomationIdPropertyChanged);

        //  SenderClassId Property
        public static readonly BindableProperty SenderClassIdProperty = BindableProperty.Create("SenderClassId", returnType: typeof(string), declaringType: typeof(SwapLayout), defaultValue: default(string), defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: SenderClassIdPropertyChanged);

        #endregion
        #region Property Changed Handlers

        /// <summary>
        /// Places the supplied view inside the MainContent container built by the XAML; a null
        /// value leaves the container empty.
        /// </summary>
        private static void MainContentTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SwapLayout)bindable).MainContent.Content = (Xamarin.Forms.View)newValue;
        }

        private static void BranchContentTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SwapLayout)bindable).BranchContent.Content = (Xamarin.Forms.View)newValue;
        }

        /// <summary>
        /// Only a change to true triggers a swap to main. Changes to false, such as the reset done
        /// during a swap to the branch, do nothing here. Xamarin.Forms calls this only when the
        /// stored value differs, so setting true while it is already true has no effect.
        /// </summary>
        private static void IsMainContentVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool)newValue)
            {
                ((SwapLayout)bindable).SwapesManager("SwapToMain");
            }
        }

        /// <summary>
        /// Registered for IsBranchContentVisible. A change to true asks for the branch, and a
        /// change to false is ignored, mirroring the main-side handler.
        /// </summary>
        private static void IsPushContentViewVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool)newValue)
            {
                ((SwapLayout)bindable).SwapesManager("SwapToBranch");
            }
        }

        private static void AnimationSpeedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void AnimationEasingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void CanSwapPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void SwappingSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void IsInSwappingRangePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void SenderNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void SenderAutomationIdPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void SenderClassIdPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        #endregion
        #region Getters/Setters
        public Xamarin.Forms.View MainContentTemplate
        {
            get => (Xamarin.Forms.View)GetValue(MainContentTemplateProperty);

            set => SetValue(MainContentTemplateProperty, value);
        }
        public Xamarin.Forms.View BranchContentTemplate
        {
            get => (Xamarin.Forms.View)GetValue(BranchContentTemplateProperty);

            set => SetValue(BranchContentTemplateProperty, value);
        }

        /// <summary>
        /// Set true to show main. Setting it to false on its own hides nothing, because the change
        /// handler ignores false.
        /// </summary>
        public bool IsMainContentVisible
        {
            get => (bool)GetValue(IsMainContentVisibleProperty);

            set => SetValue(IsMainContentVisibleProperty, value);
        }

        /// <summary>
        /// Set true to show the branch. Setting it to false on its own does not switch back to
        /// main.
        /// </summary>
        public bool IsBranchContentVisible
        {
            get => (bool)GetValue(IsBranchContentVisibleProperty);

            set => SetValue(IsBranchContentVisibleProperty, value);
        }

        /// <summary>
        /// Duration in milliseconds passed to every FadeTo call; defaults to 100.
        /// </summary>
        public uint AnimationSpeed
        {
            get => (uint)GetValue(AnimationSpeedProperty);

            set => SetValue(AnimationSpeedProperty, value);
        }

        /// <summary>
        /// Easing curve used for both the fade-out and the fade-in; defaults to linear.
        /// </summary>
        public Easing AnimationEasing
        {
            get => (Easing)GetValue(AnimationEasingProperty);

            set => SetValue(AnimationEasingProperty, value);
        }


        /// <summary>
        /// Plain CLR property, not bindable, so it cannot be the target of a binding. Auto lets
        /// size changes choose the side, while BySwapContentsCommand leaves the choice to the
        /// command.
        /// </summary>
        public SwapModeEnum SwapMode { get; set; } = SwapModeEnum.Auto;

        /// <summary>
        /// Gates both modes. When false, Auto mode always picks main on a size change, and the
        /// command records the sender but swaps nothing.
        /// </summary>
        public bool CanSwap
        {
            get => (bool)GetValue(CanSwapProperty);

            set => SetValue(CanSwapProperty, value);
        }

        /// <summary>
        /// Threshold compared with the dimension chosen by SwapBy. At the default of 0, Auto mode
        /// never shows the branch.
        /// </summary>
        public double SwappingSize
        {
            get => (double)GetValue(SwappingSizeProperty);

            set => SetValue(SwappingSizeProperty, value);
        }

        /// <summary>
        /// Recomputed on every size change in either mode; only this class can set it.
        /// </summary>
        public bool IsInSwappingRange
        {
            get => (bool)GetValue(IsInSwappingRangeProperty);

            internal set => SetValue(IsInSwappingRangeProperty, value);
        }



        public delegate void OnSwapDelegate(object sender, EventArgs e);

        /// <summary>
        /// Event raised before the main content is swapped for the branch content.
        /// </summary>
        public event OnSwapDelegate OnMainToBranch;
        /// <summary>
        /// Event raised before the branch content is swapped for the main content.
        /// </summary>
        public event OnSwapDelegate OnBranchToMain;
        /// <summary>
        /// Event raised after the contents have been swapped.
        /// </summary>
        public event OnSwapDelegate Swapped;


        /// <summary>
        /// The Command to Swap
        /// </summary>
        public ICommand SwapContentsCommand { get; internal set; }

        /// <summary>
        /// The Name of the object that called the swap
        /// </summary>
        public string SenderName
        {
            get => (string)GetValue(SenderNameProperty);
            // Written only by SwapContents, from the StyleId of the command parameter, and cleared
            // when the parameter is null or a string.
            private set => SetValue(SenderNameProperty, value);
        }

        /// <summary>
        /// The SenderAutomationId.
        /// </summary>
        public string SenderAutomationId
        {
            get => (string)GetValue(SenderAutomationIdProperty);
            private set => SetValue(SenderAutomationIdProperty, value);
        }


        /// <summary>
        /// The SenderClassId.
        /// </summary>
        public string SenderClassId
        {
            get => (string)GetValue(SenderClassIdProperty);
            private set => SetValue(SenderClassIdProperty, value);
        }




        #endregion
        /// <summary>
        /// Chooses whether Height or Width is compared with SwappingSize; defaults to Width.
        /// </summary>
        public SwapByEnum SwapBy { get; set; } = SwapByEnum.Width;
        #region Constructor

        public SwapLayout()
        {
            // Must run first: it builds MainContent and BranchContent, which the following lines
            // use.
            InitializeComponent();
            // Takes the property defaults, so the main view starts visible and the branch hidden
            // before any swap.
            MainContent.IsVisible = IsMainContentVisible;
            BranchContent.IsVisible = IsBranchContentVisible;
            // The parameter is forwarded unchanged; SwapContents treats strings, null and other
            // objects differently.
            SwapContentsCommand = new Command((parameter) => this.SwapContents(parameter));
            SizeChanged += this.SwapLayout_SizeChanged;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Performs the switch requested by a visibility flag. Each case proceeds only when the
        /// target template is set and its flag is still true. Otherwise nothing changes, and both
        /// flags can stay true. FadeTo returns a task that is not awaited here, so the visibility
        /// flips and the Swapped event run right away, before the animations finish.
        /// </summary>
        private void SwapesManager(string parameter)
        {
            switch (parameter)
            {
                case "SwapToBranch":
                    if ((BranchContentTemplate != default && IsBranchContentVisible))
                    {
                        // Raised before anything changes; the event args passed are always null.
                        OnMainToBranch?.Invoke(this, null);
                        MainContent.FadeTo(0, AnimationSpeed, AnimationEasing);
                        MainContent.IsVisible = false;
                        // Resetting the other flag re-arms its change handler, so a later true
                        // swaps back. That handler ignores false, so this assignment does not
                        // start another swap.
                        IsMainContentVisible = false;
                        BranchContent.IsVisible = true;
                        BranchContent.FadeTo(1, AnimationSpeed, AnimationEasing);
                        Swapped?.Invoke(this, null);
                    }
                    break;

                case "SwapToMain":
                    if ((MainContentTemplate != default && IsMainContentVisible))
                    {
                        OnBranchToMain?.Invoke(this, null);
                        BranchContent.FadeTo(0, AnimationSpeed, AnimationEasing);
                        BranchContent.IsVisible = false;
                        IsBranchContentVisible = false;
                        MainContent.IsVisible = true;
                        MainContent.FadeTo(1, AnimationSpeed, AnimationEasing);
                        Swapped?.Invoke(this, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Records which side the command last showed. Only SwapContents reads or writes it, so
        /// swaps caused by size changes or direct flag sets leave it unchanged.
        /// </summary>
        private bool swapped = false;


        /// <summary>
        /// Body of SwapContentsCommand. A non-string parameter is read through dynamic binding for
        /// StyleId, AutomationId and ClassId, so an object lacking those members throws at run
        /// time. For example, in command mode with a Button as parameter, the first call shows the
        /// branch and sets swapped, and the second call shows main again.
        /// </summary>
        private void SwapContents(dynamic parameter)
        {
            if (parameter != null && parameter.GetType() != typeof(string))
            {
                SenderName = parameter.StyleId;
                SenderAutomationId = parameter.AutomationId;
                SenderClassId = parameter.ClassId;
            }
            else
            {
                if (SenderName != null || SenderAutomationId != null || SenderClassId != null)
                {
                    SenderName = null;
                    SenderAutomationId = null;
                    SenderClassId = null;
                }
            }

            // Outside command mode, or with CanSwap false, the sender is still recorded or cleared
            // above, but no swap happens.
            if (SwapMode == SwapModeEnum.BySwapContentsCommand && CanSwap)
            {
                // Null and non-string parameters toggle between the sides using swapped, while
                // strings name the target side explicitly.
                if (parameter == null || parameter.GetType() != typeof(string))
                {
                    if (swapped)
                    {
                        IsMainContentVisible = true;
                        swapped = false;
                    }
                    else
                    {
                        IsBranchContentVisible = true;
                        swapped = true;
                    }
                }
                else
                {

                    // Strings other than the two known names are ignored, leaving both the
                    // visibility flags and swapped unchanged.
                    switch (parameter.ToString())
                    {
                        case "SwapToBranch":
                            IsBranchContentVisible = true;
                            swapped = true;
                            break;

                        case "SwapToMain":
                            IsMainContentVisible = true;
                            swapped = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Example: with SwapBy Width and SwappingSize 600, a width of 500 makes IsInSwappingRange
        /// true and shows the branch, while 800 shows main. Setting a flag that is already true
        /// does nothing, so repeated resizes on the same side cause no further swaps.
        /// </summary>
        private void SwapLayout_SizeChanged(object sender, EventArgs e)
        {
            double actualSize = SwapBy == SwapByEnum.Height ? Height : Width;

            IsInSwappingRange = (actualSize <= SwappingSize);

            switch (SwapMode)
            {
                case SwapModeEnum.Auto:
                    if (CanSwap && SwappingSize > 0 && IsInSwappingRange)
                    {
                        IsBranchContentVisible = true;
                    }
                    else
                    {
                        IsMainContentVisible = true;
                    }
                    break;

                default:
                    //Manual Handled through the SwapContentsCommand
                    break;
            }
        }

        #endregion
        #region Enums

        /// <summary>
        /// Selects which dimension SwapLayout_SizeChanged compares with SwappingSize.
        /// </summary>
        public enum SwapByEnum
        {
            Height = 0,
            Width = 1,
        }

        /// <summary>
        /// Selects whether size changes or SwapContentsCommand decide which side is shown.
        /// </summary>
        public enum SwapModeEnum
        {
            Auto = 0,
            BySwapContentsCommand = 1,
        }

        #endregion
    }
}
