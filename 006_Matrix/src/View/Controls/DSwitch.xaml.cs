/*
 * Draws a two-state switch from two framed elements: Thumb, which stays in place, and Track, which
 * TranslateTo slides between the left edge and the right end. A tap flips IsToggled. Its property
 * callback then runs SetSwitchStyle, which swaps colours and templates, awaits the slide, and only
 * then raises Toggled, runs ToggledCommand and runs every entry of ToggledCommandsList. Most style
 * properties push a new value straight onto Thumb or Track, while the Toggled* style properties
 * are read only inside SetSwitchStyle. Track_SizeChanged puts Track back at the right end when
 * sizes change while the switch is on.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DSwitch : ContentView
    {
        #region Delegates + Events

        /// <summary>
        /// Has the same shape as EventHandler&lt;ToggledEventArgs&gt;, so subscribers receive the
        /// control as sender and the new state in e.Value.
        /// </summary>
        public delegate void ToggledDelegate(object sender, ToggledEventArgs e);

        /// <summary>
        /// Raised from SetSwitchStyle only after the slide animation has been awaited, so
        /// subscribers see the switch already at its final position.
        /// </summary>
        public event ToggledDelegate Toggled;

        #endregion

        #region Contrustors + Methos

        /// <summary>
        /// Contrustor + Methos
        /// </summary>
        public DSwitch()
        {
            // Inizizlize component
            InitializeComponent();

            // Check size change of the track
            Track.SizeChanged += Track_SizeChanged;

            //--- Thumb Style 
            // size           
            Thumb.HeightRequest = ThumbHeightRequest;
            // These lines read the bindable-property defaults, because no property callback has
            // run yet when the constructor executes. With the defaults, Thumb is 50 wide and 30
            // high.
            Thumb.WidthRequest = ThumbWidthRequest;
            // Color            
            Thumb.BackgroundColor = ThumbBackgroundColor;
            // Thumb starts in the untoggled colours, white with a light gray border, matching
            // IsToggled's default of false.
            Thumb.BorderColor = ThumbBorderColor;
            //border
            Thumb.CornerRadius = (float)Thumb.HeightRequest / 2;
            // The corner radius is half the height, so with the default height of 30 it is 15 and
            // the frame is pill shaped. Changing ThumbHeightRequest later recomputes it, as it does
            // the track's size and radius below; setting ThumbBorderRadius replaces it.
            Thumb.BorderWidth = ThumbBorderWidth;

            //-- Track Style       
            //Color
            Track.BackgroundColor = TrackBackgroundColor;
            // Track also starts in its untoggled colours. SetSwitchStyle swaps these for the
            // Toggled* values only when IsToggled becomes true.
            Track.BorderColor = TrackBorderColor;
            // Only Track's border width is set here; TrackBorderWidth plays no part in the size
            // computed below.
            Track.BorderWidth = TrackBorderWidth;


            // size
            TrackHeight = Track.HeightRequest = Thumb.HeightRequest - ThumbBorderWidth;
            // Track is made square, as wide as it is high. With the defaults its side is 30 - 2 =
            // 28, and the 14 radius set next makes it round.
            Track.WidthRequest = Thumb.HeightRequest - ThumbBorderWidth;
            // TrackHeight starts from the values available at construction; a later
            // ThumbHeightRequest recomputes it.
            Track.CornerRadius = (float)TrackHeight / 2;

            // commands          
            ToggledCommandsList = ToggledCommandsList ?? new ObservableCollection<NewCommand>();
        }

        /// <summary>
        /// Tap Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwitchTapped(object sender, EventArgs e)
        {
            // Writing IsToggled goes through SetValue, so the property callback runs
            // SetSwitchStyle. Because the property binds TwoWay by default, a bound source also
            // receives the new value.
            IsToggled = !IsToggled;
        }

        /// <summary>
        /// Toggle Animation
        /// </summary>
        private async void SetSwitchStyle()
        {
            // Toggled Style          
            if (IsToggled)
            {
                // In the toggled branch, colours are always replaced, but templates are replaced
                // only when a toggled variant is set.
                Thumb.BackgroundColor = ToggledThumbBackgroundColor;
                Thumb.BorderColor = ToggledThumbBorderColor;
                // When no toggled thumb content is set, whatever ThumbContent already shows stays
                // in place while the switch is on.
                if (ToggledThumbContentTemplate != null)
                {
                    // The same View instance is placed into ThumbContent on every toggle, as the
                    // untoggled branch does with ThumbContentTemplate.
                    ThumbContent.Content = ToggledThumbContentTemplate;
                }
                // A null ToggledThumbControlTemplate leaves the current control template in place
                // rather than clearing it.
                if (ToggledThumbControlTemplate != null)
                {
                    // The toggled control template replaces the one set through
                    // ThumbControlTemplate until the switch is turned off again.
                    ThumbContent.ControlTemplate = ToggledThumbControlTemplate;
                }

                // animation
                Track.BackgroundColor = ToggledTrackBackgroundColor;
                // The toggled track colours default to white for both background and border. They
                // are read only here, so setting them while the switch is on changes nothing until
                // the next toggle.
                Track.BorderColor = ToggledTrackBorderColor;
                // As with the thumb, a null toggled track template keeps the current one.
                if (ToggledTrackContentTemplate != null)
                {
                    // Track receives the toggled content before it starts to move, so the new
                    // content slides along with it.
                    Track.ContentTemplate = ToggledTrackContentTemplate;
                }
                // Applied before the slide, like the content above.
                if (ToggledTrackControlTemplate != null)
                {
                    // ToggledTrackControlTemplate stays on Track until the untoggled branch puts
                    // TrackControlTemplate back.
                    Track.ControlTemplate = ToggledTrackControlTemplate;
                }
                // The end X is this control's Width minus the thumb border, Track's own width and
                // 2 more. For example, a control 50 wide with a 28-wide Track and a border of 2
                // gives 50 - 2 - 28 - 2 = 18. The move lasts AnimationSpeed milliseconds, 150 by
                // default, using AnimationEasing.
                await Track.TranslateTo(Width - ThumbBorderWidth - Track.Width - 2, 0, AnimationSpeed, AnimationEasing);
            }
            // Non-Toggled Style
            else
            {
                // The untoggled branch restores the plain colours. These are the same values the
                // constructor applied.
                Thumb.BackgroundColor = ThumbBackgroundColor;
                Thumb.BorderColor = ThumbBorderColor;
                // Unlike the toggled branch, this assignment has no null check, so a null
                // ThumbContentTemplate empties ThumbContent.
                ThumbContent.Content = ThumbContentTemplate;
                // Assigned even when null, which removes any control template the toggled state
                // put there.
                ThumbContent.ControlTemplate = ThumbControlTemplate;

                // animation
                Track.BackgroundColor = TrackBackgroundColor;
                // Restored from the current bindable values, so colour changes made while the
                // switch was on take effect here.
                Track.BorderColor = TrackBorderColor;
                // A null TrackContentTemplate clears the content that the toggled state may have
                // set.
                Track.ContentTemplate = TrackContentTemplate;
                // Like the content template, this is restored even when null.
                Track.ControlTemplate = TrackControlTemplate;
                // Sliding to X 0 returns Track to the left edge, where layout first placed it.
                await Track.TranslateTo(0, 0, AnimationSpeed, AnimationEasing);
            }

            //handlers           
            Toggled?.Invoke(this, new ToggledEventArgs(IsToggled));
            // The event and the commands run after the await. They report IsToggled as it stands
            // when the animation ends. If another tap happened during the slide, that value can
            // differ from the one that started this call.
            ToggledCommand?.Execute(ToggledCommandParameter);
            // A null list is replaced by an empty one, so the loop is skipped rather than throwing
            // when the list was set to null after construction.
            foreach (var c in ToggledCommandsList ?? new ObservableCollection<NewCommand>())
            {
                // Each entry runs in list order with its own parameter, after ToggledCommand. No
                // entry is skipped.
                c.Command.Execute(c.CommandParameter);
            }
        }

        /// <summary>
        /// Called whenever Track's size changes, including its first layout. While the switch is
        /// off, Track stays at X 0 and needs no correction.
        /// </summary>
        private void Track_SizeChanged(object sender, EventArgs e)
        {
            // in edge cases will remain the size fixed after the animation
            if (IsToggled && Width > -1 && Track.Width > -1)
            {
                // This applies the same end position as the toggled animation, but at once and
                // without easing. The -1 checks skip sizes that are not yet measured, because
                // Xamarin.Forms reports -1 before the first layout.
                Track.TranslationX = Width - ThumbBorderWidth - Track.Width - 2;
            }
        }

        #endregion

        #region DSwitch Prop

        //Step 1: declaring bindable properties 
        public static readonly BindableProperty ThumbHeightRequestProperty = BindableProperty.Create(propertyName: "ThumbHeightRequest", returnType: typeof(double), declaringType: typeof(DSwitch), defaultValue: (double)30, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Thumb.HeightRequest = (double)newValue; DSwitch.Thumb.CornerRadius = (float)DSwitch.Thumb.HeightRequest / 2; DSwitch.TrackHeight = DSwitch.Track.HeightRequest = DSwitch.Track.WidthRequest = DSwitch.Thumb.HeightRequest - DSwitch.ThumbBorderWidth; DSwitch.Track.CornerRadius = (float)DSwitch.TrackHeight / 2; } });
        /// <summary>
        /// Thumb's width changes only Thumb. Track's size and the slide distance come from Thumb's
        /// height, ThumbBorderWidth and the control's Width, not from this value.
        /// </summary>
        public static readonly BindableProperty ThumbWidthRequestProperty = BindableProperty.Create(propertyName: "ThumbWidthRequest", returnType: typeof(double), declaringType: typeof(DSwitch), defaultValue: (double)50, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Thumb.WidthRequest = (double)newValue; } });
        /// <summary>
        /// Despite the name, this holds a View instance, not a template. The same instance is
        /// placed into ThumbContent on change and again whenever the switch turns off.
        /// </summary>
        public static readonly BindableProperty ThumbContentTemplateProperty = BindableProperty.Create(propertyName: "ThumbContentTemplate", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.ThumbContent.Content = (Xamarin.Forms.View)newValue; } });
        /// <summary>
        /// Applied at once whatever the state. Next time the switch turns on, a non-null
        /// ToggledThumbControlTemplate replaces it.
        /// </summary>
        public static readonly BindableProperty ThumbControlTemplateProperty = BindableProperty.Create(propertyName: "ThumbControlTemplate", returnType: typeof(ControlTemplate), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.ThumbContent.ControlTemplate = (ControlTemplate)newValue; } });
        /// <summary>
        /// This is written to Thumb at once, even while the switch is on, where it shows until the
        /// next toggle repaints the toggled colour.
        /// </summary>
        public static readonly BindableProperty ThumbBackgroundColorProperty = BindableProperty.Create(propertyName: "ThumbBackgroundColor", returnType: typeof(Color), declaringType: typeof(DSwitch), defaultValue: Color.White, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Thumb.BackgroundColor = (Color)newValue; } });
        /// <summary>
        /// Like the background colour, this reaches Thumb at once, even while the switch is on.
        /// </summary>
        public static readonly BindableProperty ThumbBorderColorProperty = BindableProperty.Create(propertyName: "ThumbBorderColor", returnType: typeof(Color), declaringType: typeof(DSwitch), defaultValue: Color.LightGray, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Thumb.BorderColor = (Color)newValue; } });
        /// <summary>
        /// This callback only updates Thumb's border. Track's size uses ThumbBorderWidth only when
        /// ThumbHeightRequest changes, so setting it before ThumbHeightRequest makes it count in
        /// Track's size. It also shifts the slide end X used in SetSwitchStyle and
        /// Track_SizeChanged.
        /// </summary>
        public static readonly BindableProperty ThumbBorderWidthProperty = BindableProperty.Create(propertyName: "ThumbBorderWidth", returnType: typeof(double), declaringType: typeof(DSwitch), defaultValue: (double)2, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Thumb.BorderWidth = (double)newValue; } });
        /// <summary>
        /// The default 0 is never applied, because the constructor sets Thumb's radius from its
        /// height. A later ThumbHeightRequest change overwrites any radius set here.
        /// </summary>
        public static readonly BindableProperty ThumbBorderRadiusProperty = BindableProperty.Create(propertyName: "ThumbBorderRadius", returnType: typeof(float), declaringType: typeof(DSwitch), defaultValue: (float)0, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Thumb.CornerRadius = (float)newValue; } });

        /// <summary>
        /// The callbacks of the four toggled thumb properties are empty, so their values take
        /// effect only inside SetSwitchStyle's toggled branch.
        /// </summary>
        public static readonly BindableProperty ToggledThumbContentTemplateProperty = BindableProperty.Create(propertyName: "ToggledThumbContentTemplate", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// A null value keeps whatever control template ThumbContent already has when the switch
        /// turns on.
        /// </summary>
        public static readonly BindableProperty ToggledThumbControlTemplateProperty = BindableProperty.Create(propertyName: "ToggledThumbControlTemplate", returnType: typeof(ControlTemplate), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// Both toggled thumb colours share this default, so the border merges with the background
        /// unless set apart.
        /// </summary>
        public static readonly BindableProperty ToggledThumbBackgroundColorProperty = BindableProperty.Create(propertyName: "ToggledThumbBackgroundColor", returnType: typeof(Color), declaringType: typeof(DSwitch), defaultValue: Color.FromHex("#1e90ff"), defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// This value is read only when the switch turns on.
        /// </summary>
        public static readonly BindableProperty ToggledThumbBorderColorProperty = BindableProperty.Create(propertyName: "ToggledThumbBorderColor", returnType: typeof(Color), declaringType: typeof(DSwitch), defaultValue: Color.FromHex("#1e90ff"), defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });

        /// <summary>
        /// Like ThumbContentTemplate, this holds a View, which is passed to Track.ContentTemplate
        /// on change and again when the switch turns off.
        /// </summary>
        public static readonly BindableProperty TrackContentTemplateProperty = BindableProperty.Create(propertyName: "TrackContentTemplate", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Track.ContentTemplate = (Xamarin.Forms.View)newValue; } });
        /// <summary>
        /// Applied at once; turning the switch on replaces it only when ToggledTrackControlTemplate
        /// is not null.
        /// </summary>
        public static readonly BindableProperty TrackControlTemplateProperty = BindableProperty.Create(propertyName: "TrackControlTemplate", returnType: typeof(ControlTemplate), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Track.ControlTemplate = (ControlTemplate)newValue; } });
        /// <summary>
        /// Track takes this colour at once, even while the switch is on, until the next toggle
        /// repaints it.
        /// </summary>
        public static readonly BindableProperty TrackBackgroundColorProperty = BindableProperty.Create(propertyName: "TrackBackgroundColor", returnType: typeof(Color), declaringType: typeof(DSwitch), defaultValue: Color.LightGray, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Track.BackgroundColor = (Color)newValue; } });
        /// <summary>
        /// This is the untoggled border colour of the sliding Track.
        /// </summary>
        public static readonly BindableProperty TrackBorderColorProperty = BindableProperty.Create(propertyName: "TrackBorderColor", returnType: typeof(Color), declaringType: typeof(DSwitch), defaultValue: Color.White, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Track.BorderColor = (Color)newValue; } });
        /// <summary>
        /// Only the border changes; Track's width, height and radius stay as the thumb height
        /// computed them.
        /// </summary>
        public static readonly BindableProperty TrackBorderWidthProperty = BindableProperty.Create(propertyName: "TrackBorderWidth", returnType: typeof(double), declaringType: typeof(DSwitch), defaultValue: (double)2, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Track.BorderWidth = (double)newValue; } });
        /// <summary>
        /// As with ThumbBorderRadius, the 0 default is never applied, and ThumbHeightRequest
        /// changes overwrite it with half of TrackHeight.
        /// </summary>
        public static readonly BindableProperty TrackBorderRadiusProperty = BindableProperty.Create(propertyName: "TrackBorderRadius", returnType: typeof(float), declaringType: typeof(DSwitch), defaultValue: (float)0, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { if (bindable is DSwitch DSwitch) { DSwitch.Track.CornerRadius = (float)newValue; } });

        /// <summary>
        /// The four toggled track properties also have empty callbacks and are read only when the
        /// switch turns on.
        /// </summary>
        public static readonly BindableProperty ToggledTrackContentTemplateProperty = BindableProperty.Create(propertyName: "ToggledTrackContentTemplate", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// A null value keeps Track's current control template when the switch turns on.
        /// </summary>
        public static readonly BindableProperty ToggledTrackControlTemplateProperty = BindableProperty.Create(propertyName: "ToggledTrackControlTemplate", returnType: typeof(ControlTemplate), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// With this default and the white toggled border, the moving Track is all white while the
        /// switch is on.
        /// </summary>
        public static readonly BindableProperty ToggledTrackBackgroundColorProperty = BindableProperty.Create(propertyName: "ToggledTrackBackgroundColor", returnType: typeof(Color), declaringType: typeof(DSwitch), defaultValue: Color.White, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// This value is read only in SetSwitchStyle's toggled branch.
        /// </summary>
        public static readonly BindableProperty ToggledTrackBorderColorProperty = BindableProperty.Create(propertyName: "ToggledTrackBorderColor", returnType: typeof(Color), declaringType: typeof(DSwitch), defaultValue: Color.White, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });

        /// <summary>
        /// This wrapper goes through SetValue, so a write from code runs the same callback as a
        /// XAML setter or a binding.
        /// </summary>
        public double ThumbHeightRequest
        {
            get { return (double)GetValue(ThumbHeightRequestProperty); }
            set { SetValue(ThumbHeightRequestProperty, value); }
        }
        public double ThumbWidthRequest
        {
            get { return (double)GetValue(ThumbWidthRequestProperty); }
            set { SetValue(ThumbWidthRequestProperty, value); }
        }
        public Xamarin.Forms.View ThumbContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(ThumbContentTemplateProperty); }
            set { SetValue(ThumbContentTemplateProperty, value); }
        }
        public ControlTemplate ThumbControlTemplate
        {
            get { return (ControlTemplate)GetValue(ThumbControlTemplateProperty); }
            set { SetValue(ThumbControlTemplateProperty, value); }
        }
        public Color ThumbBackgroundColor
        {
            get { return (Color)GetValue(ThumbBackgroundColorProperty); }
            set { SetValue(ThumbBackgroundColorProperty, value); }
        }
        public Color ThumbBorderColor
        {
            get { return (Color)GetValue(ThumbBorderColorProperty); }
            set { SetValue(ThumbBorderColorProperty, value); }
        }
        public double ThumbBorderWidth
        {
            get { return (double)GetValue(ThumbBorderWidthProperty); }
            set { SetValue(ThumbBorderWidthProperty, value); }
        }
        public float ThumbBorderRadius
        {
            get { return (float)GetValue(ThumbBorderRadiusProperty); }
            set { SetValue(ThumbBorderRadiusProperty, value); }
        }

        public Xamarin.Forms.View ToggledThumbContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(ToggledThumbContentTemplateProperty); }
            set { SetValue(ToggledThumbContentTemplateProperty, value); }
        }
        public ControlTemplate ToggledThumbControlTemplate
        {
            get { return (ControlTemplate)GetValue(ToggledThumbControlTemplateProperty); }
            set { SetValue(ToggledThumbControlTemplateProperty, value); }
        }
        public Color ToggledThumbBackgroundColor
        {
            get { return (Color)GetValue(ToggledThumbBackgroundColorProperty); }
            set { SetValue(ToggledThumbBackgroundColorProperty, value); }
        }
        public Color ToggledThumbBorderColor
        {
            get { return (Color)GetValue(ToggledThumbBorderColorProperty); }
            set { SetValue(ToggledThumbBorderColorProperty, value); }
        }

        /// <summary>
        /// This is written by the constructor and by ThumbHeightRequest, and is read-only for
        /// callers.
        /// </summary>
        public double TrackHeight
        {
            // A plain CLR property, not bindable, so it raises no change notification and binding
            // to it gives only the value read at bind time.
            get; private set;
        }
        public Xamarin.Forms.View TrackContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(TrackContentTemplateProperty); }
            set { SetValue(TrackContentTemplateProperty, value); }
        }
        public ControlTemplate TrackControlTemplate
        {
            get { return (ControlTemplate)GetValue(TrackControlTemplateProperty); }
            set { SetValue(TrackControlTemplateProperty, value); }
        }
        public Color TrackBackgroundColor
        {
            get { return (Color)GetValue(TrackBackgroundColorProperty); }
            set { SetValue(TrackBackgroundColorProperty, value); }
        }
        public Color TrackBorderColor
        {
            get { return (Color)GetValue(TrackBorderColorProperty); }
            set { SetValue(TrackBorderColorProperty, value); }
        }
        public double TrackBorderWidth
        {
            get { return (double)GetValue(TrackBorderWidthProperty); }
            set { SetValue(TrackBorderWidthProperty, value); }
        }
        public float TrackBorderRadius
        {
            get { return (float)GetValue(TrackBorderRadiusProperty); }
            set { SetValue(TrackBorderRadiusProperty, value); }
        }

        public Xamarin.Forms.View ToggledTrackContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(ToggledTrackContentTemplateProperty); }
            set { SetValue(ToggledTrackContentTemplateProperty, value); }
        }
        public ControlTemplate ToggledTrackControlTemplate
        {
            get { return (ControlTemplate)GetValue(ToggledTrackControlTemplateProperty); }
            set { SetValue(ToggledTrackControlTemplateProperty, value); }
        }
        public Color ToggledTrackBackgroundColor
        {
            get { return (Color)GetValue(ToggledTrackBackgroundColorProperty); }
            set { SetValue(ToggledTrackBackgroundColorProperty, value); }
        }
        public Color ToggledTrackBorderColor
        {
            get { return (Color)GetValue(ToggledTrackBorderColorProperty); }
            set { SetValue(ToggledTrackBorderColorProperty, value); }
        }

        /// <summary>
        /// use via binding with models that implements INotifyPropertyChanged
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(propertyName: "IsToggled", returnType: typeof(bool), declaringType: typeof(DSwitch), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => { ((DSwitch)bindable).SetSwitchStyle(); });
        /// <summary>
        /// Its callback is empty; the command is read only after each slide finishes, not when it
        /// is assigned.
        /// </summary>
        public static readonly BindableProperty ToggledCommandProperty = BindableProperty.Create(propertyName: "ToggledCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// This parameter is passed to ToggledCommand only; each list entry carries its own
        /// parameter.
        /// </summary>
        public static readonly BindableProperty ToggledCommandParameterProperty = BindableProperty.Create(propertyName: "ToggledCommandParameter", returnType: typeof(object), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// Defaults to null, but the constructor puts an empty collection here when nothing was
        /// set, so items can be added without assigning a list first. The binding mode is TwoWay,
        /// so a bound source receives a list that the control itself assigns.
        /// </summary>
        public static readonly BindableProperty ToggledCommandsListProperty = BindableProperty.Create(propertyName: "ToggledCommandsList", returnType: typeof(ObservableCollection<NewCommand>), declaringType: typeof(DSwitch), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { });

        /// <summary>
        /// TranslateTo's duration in milliseconds, read afresh at every toggle, so a change affects
        /// only later slides.
        /// </summary>
        public static readonly BindableProperty AnimationSpeedProperty = BindableProperty.Create(propertyName: "AnimationSpeed", returnType: typeof(uint), declaringType: typeof(DSwitch), defaultValue: (uint)150, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// The easing for both directions of the slide, read at each toggle.
        /// </summary>
        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.Create(propertyName: "AnimationEasing", returnType: typeof(Xamarin.Forms.Easing), declaringType: typeof(DSwitch), defaultValue: Xamarin.Forms.Easing.CubicOut, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { });

        /// <summary>
        /// use after code behind that implements our binding or some other old ways 
        /// </summary>
        public bool IsToggled
        {
            // Reads the stored value, which becomes the new state as soon as it is set, before the
            // animation in SetSwitchStyle ends.
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }
        public System.Windows.Input.ICommand ToggledCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ToggledCommandProperty); }
            set { SetValue(ToggledCommandProperty, value); }
        }
        public object ToggledCommandParameter
        {
            get { return GetValue(ToggledCommandParameterProperty); }
            set { SetValue(ToggledCommandParameterProperty, value); }
        }
        /// <summary>
        /// The generic type is spelled with its full namespace here, though the file already
        /// imports it; it is the same type as in the bindable property.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<NewCommand> ToggledCommandsList
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<NewCommand>)GetValue(ToggledCommandsListProperty); }
            set { SetValue(ToggledCommandsListProperty, value); }
        }

        /// <summary>
        /// A uint, so negative durations cannot be set; 0 gives the shortest slide the animation
        /// system allows.
        /// </summary>
        public uint AnimationSpeed
        {
            get { return (uint)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }
        public Xamarin.Forms.Easing AnimationEasing
        {
            get { return (Xamarin.Forms.Easing)GetValue(AnimationEasingProperty); }
            set { SetValue(AnimationEasingProperty, value); }
        }

        #endregion
    }
}
