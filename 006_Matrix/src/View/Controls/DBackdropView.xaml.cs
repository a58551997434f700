/*
 * Implements a collapsible bottom panel: a header strip with a toggle button, above a content area
 * that slides open upward and shrinks back to the header. Bindable properties push their values
 * straight into the named XAML children through change callbacks, and the constructor copies the
 * defaults in once. Open, Close and OpenCloseDynamically share the private opened flag and the
 * IsOpen/IsOpening properties, and they resize the border element while rotating the button. The
 * button, header swipe, header double tap, the three ICommand properties and disabling the control
 * all lead to these methods.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DBackdropView : Syncfusion.XForms.Border.SfBorder
    {
        #region Constructor
        /// <summary>
        /// Bindable property change callbacks do not run for default values, so the constructor
        /// assigns each default to its child element by hand. This keeps the visuals matching the
        /// properties before anything is bound.
        /// </summary>
        public DBackdropView()
        {
            InitializeComponent();

            // Subscribes before any other step so the IsEnabled check in
            // DBackdropView_PropertyChanged covers the whole lifetime of the control.
            PropertyChanged += DBackdropView_PropertyChanged;

            DBackdropHeaderContent.Content = HeaderTemplate;
            Header.BackgroundColor = HeaderBackgroundColor;

            HeaderH.Height = HeaderHeight;

            OpenButton.BackgroundColor = ButtonBackgroundColor;
            OpenButton.Image = ButtonImage;

            DBackdropContent.Content = ContentTemplate;
            DBackdropContent.HeightRequest = ContentHeightOpened;

            // With the defaults of 100 and 45 this gives 145. Open recomputes it each time, so
            // later changes to either height are picked up there.
            OpenHeight = ContentHeightOpened + HeaderHeight;

            // The commands wrap the same methods the gestures use, so a binding gets the same
            // guards as a tap.
            OpenCommand = new Command(Open);
            CloseCommand = new Command(Close);
            OpenCloseCommand = new Command(OpenCloseDynamically);
        }
        #endregion

        #region BindableProperties
        /// <summary>
        /// Values 0, 1 and 2 stand for Left, Center and Right. ButtonHorizontalPositionProperty
        /// uses this enum as its type.
        /// </summary>
        public enum ButtonHorizontalPosition
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(Xamarin.Forms.View), typeof(DBackdropView), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).DBackdropContent.Content = (Xamarin.Forms.View)newValue;
            });

        public static readonly BindableProperty ContentHeightOpenedProperty = BindableProperty.Create(nameof(ContentHeightOpened), typeof(double), typeof(DBackdropView), 100.0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).DBackdropContent.HeightRequest = (double)newValue;
            });

        public static readonly BindableProperty HasAnimationProperty = BindableProperty.Create(nameof(HasAnimation), typeof(bool), typeof(DBackdropView), true, BindingMode.TwoWay);

        /// <summary>
        /// A new closed height is applied to the content only while the panel is fully closed and
        /// not moving, so an open panel is not shrunk underneath its animation.
        /// </summary>
        public static readonly BindableProperty ContentHeightClosedProperty = BindableProperty.Create(nameof(ContentHeightClosed), typeof(double), typeof(DBackdropView), 0.0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (DBackdropView)bindable;
                if (view.IsOpen == false && view.IsOpening == false)
                {
                    view.DBackdropContent.HeightRequest = (double)newValue;
                }
            });

        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(Xamarin.Forms.View), typeof(DBackdropView), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).DBackdropHeaderContent.Content = (Xamarin.Forms.View)newValue;
            });

        public static readonly BindableProperty HeaderHeightProperty = BindableProperty.Create(nameof(HeaderHeight), typeof(double), typeof(DBackdropView), 45.0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).HeaderH.Height = (double)newValue;
            });

        /// <summary>
        /// One color fills the header and the border line, so the two never show different colors
        /// after a change.
        /// </summary>
        public static readonly BindableProperty HeaderBackgroundColorProperty = BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(DBackdropView), Color.Gray, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var view = (DBackdropView)bindable;
                view.Header.BackgroundColor = (Color)newValue;
                view.DBackdropViewName.BorderColor = (Color)newValue;
            });

        public static readonly BindableProperty EnableHeaderSwipeProperty = BindableProperty.Create(nameof(EnableHeaderSwipe), typeof(bool), typeof(DBackdropView), true, BindingMode.TwoWay);

        public static readonly BindableProperty EnableHeaderDoubleTapProperty = BindableProperty.Create(nameof(EnableHeaderDoubleTap), typeof(bool), typeof(DBackdropView), true, BindingMode.TwoWay);

        /// <summary>
        /// The property name is given as a string literal, because nameof here would refer to the
        /// enum that has the same name.
        /// </summary>
        public static readonly BindableProperty ButtonHorizontalPositionProperty = BindableProperty.Create("ButtonHorizontalPosition", typeof(ButtonHorizontalPosition), typeof(DBackdropView), ButtonHorizontalPosition.Right, BindingMode.OneWay);

        public static readonly BindableProperty ButtonBackgroundColorProperty = BindableProperty.Create(nameof(ButtonBackgroundColor), typeof(Color), typeof(DBackdropView), Color.Default, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).OpenButton.BackgroundColor = (Color)newValue;
            });

        public static readonly BindableProperty ButtonImageProperty = BindableProperty.Create(nameof(ButtonImage), typeof(string), typeof(DBackdropView), "Images\\SFSuMini.png", BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).OpenButton.Image = (string)newValue;
            });

        public static readonly BindableProperty ButtonVisibilityProperty = BindableProperty.Create(nameof(ButtonVisibility), typeof(bool), typeof(DBackdropView), true, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).OpenButton.IsVisible = (bool)newValue;
            });

        public static readonly BindableProperty ButtonEnabledProperty = BindableProperty.Create(nameof(ButtonEnabled), typeof(bool), typeof(DBackdropView), true, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).OpenButton.IsEnabled = (bool)newValue;
            });

        public static readonly BindableProperty ButtonStyleProperty = BindableProperty.Create(nameof(ButtonStyle), typeof(Style), typeof(DBackdropView), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).OpenButton.Style = (Style)newValue;
            });

        /// <summary>
        /// Only this class can write IsOpen because of its private setter. TwoWay lets a binding
        /// observe it but not drive the opening.
        /// </summary>
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(DBackdropView), false, BindingMode.TwoWay);

        /// <summary>
        /// True from the start of Open or Close until the layout finishes. ContentHeightClosed
        /// reads it to hold back height changes during that time.
        /// </summary>
        public static readonly BindableProperty IsOpeningProperty = BindableProperty.Create(nameof(IsOpening), typeof(bool), typeof(DBackdropView), false, BindingMode.TwoWay);

        public static readonly BindableProperty CloseWhenDisabledProperty = BindableProperty.Create(nameof(CloseWhenDisabled), typeof(bool), typeof(DBackdropView), true, BindingMode.TwoWay);

        /// <summary>
        /// Passed as the length of LayoutTo and RotateTo, which Xamarin.Forms measures in
        /// milliseconds, so the default moves the panel in half a second.
        /// </summary>
        public static readonly BindableProperty AnimationSpeedProperty = BindableProperty.Create(nameof(AnimationSpeed), typeof(uint), typeof(DBackdropView), 500u, BindingMode.TwoWay);

        /// <summary>
        /// The recognizer receives the command as its own CommandParameter, so handlers are given
        /// the ICommand instance. The EnableHeaderSwipe check does not gate this command, because
        /// the recognizer runs it on its own.
        /// </summary>
        public static readonly BindableProperty HeaderSwipeCommandProperty = BindableProperty.Create(nameof(HeaderSwipeCommand), typeof(ICommand), typeof(DBackdropView), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).HeaderSwipeGesture.Command = (ICommand)newValue;
                ((DBackdropView)bindable).HeaderSwipeGesture.CommandParameter = newValue;
            });

        public static readonly BindableProperty HeaderDoubleTapCommandProperty = BindableProperty.Create(nameof(HeaderDoubleTapCommand), typeof(ICommand), typeof(DBackdropView), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((DBackdropView)bindable).HeaderDoubleTapGesture.Command = (ICommand)newValue;
                ((DBackdropView)bindable).HeaderDoubleTapGesture.CommandParameter = newValue;
            });
        #endregion

        #region Properties
        public Xamarin.Forms.View ContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public bool HasAnimation
        {
            get { return (bool)GetValue(HasAnimationProperty); }
            set { SetValue(HasAnimationProperty, value); }
        }

        public double ContentHeightOpened
        {
            get { return (double)GetValue(ContentHeightOpenedProperty); }
            set { SetValue(ContentHeightOpenedProperty, value); }
        }

        public double ContentHeightClosed
        {
            get { return (double)GetValue(ContentHeightClosedProperty); }
            set { SetValue(ContentHeightClosedProperty, value); }
        }

        public Xamarin.Forms.View HeaderTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        public Color HeaderBackgroundColor
        {
            get { return (Color)GetValue(HeaderBackgroundColorProperty); }
            set { SetValue(HeaderBackgroundColorProperty, value); }
        }

        public bool EnableHeaderSwipe
        {
            get { return (bool)GetValue(EnableHeaderSwipeProperty); }
            set { SetValue(EnableHeaderSwipeProperty, value); }
        }

        public bool EnableHeaderDoubleTap
        {
            get { return (bool)GetValue(EnableHeaderDoubleTapProperty); }
            set { SetValue(EnableHeaderDoubleTapProperty, value); }
        }

        public Color ButtonBackgroundColor
        {
            get { return (Color)GetValue(ButtonBackgroundColorProperty); }
            set { SetValue(ButtonBackgroundColorProperty, value); }
        }

        public string ButtonImage
        {
            get { return (string)GetValue(ButtonImageProperty); }
            set { SetValue(ButtonImageProperty, value); }
        }

        public bool ButtonVisibility
        {
            get { return (bool)GetValue(ButtonVisibilityProperty); }
            set { SetValue(ButtonVisibilityProperty, value); }
        }

        public bool ButtonEnabled
        {
            get { return (bool)GetValue(ButtonEnabledProperty); }
            set { SetValue(ButtonEnabledProperty, value); }
        }

        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        /// <summary>
        /// Full height of the open panel, header included. Open writes it before each open.
        /// </summary>
        public double OpenHeight { get; private set; }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            private set { SetValue(IsOpenProperty, value); }
        }
        public bool IsOpening
        {
            get { return (bool)GetValue(IsOpeningProperty); }
            set { SetValue(IsOpeningProperty, value); }
        }

        public bool CloseWhenDisabled
        {
            get { return (bool)GetValue(CloseWhenDisabledProperty); }
            set { SetValue(CloseWhenDisabledProperty, value); }
        }

        public uint AnimationSpeed
        {
            get { return (uint)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }

        public ICommand HeaderSwipeCommand
        {
            get { return (ICommand)GetValue(HeaderSwipeCommandProperty); }
            set { SetValue(HeaderSwipeCommandProperty, value); }
        }

        public ICommand HeaderDoubleTapCommand
        {
            get { return (ICommand)GetValue(HeaderDoubleTapCommandProperty); }
            set { SetValue(HeaderDoubleTapCommandProperty, value); }
        }

        public ICommand OpenCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        public ICommand OpenCloseCommand { get; set; }
        #endregion

        #region MethodsAndEventsArgs
        /// <summary>
        /// All five events are raised with null as the EventArgs argument, not EventArgs.Empty.
        /// </summary>
        public delegate void OpenCloseDelegate(object sender, EventArgs e);
        public event OpenCloseDelegate Opening;
        public event OpenCloseDelegate Opened;
        public event OpenCloseDelegate Closing;
        public event OpenCloseDelegate Closed;
        public event OpenCloseDelegate ButtonTapped;

        /// <summary>
        /// Close returns at once when the panel is not open, so disabling an already closed control
        /// does nothing.
        /// </summary>
        private void DBackdropView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled" && IsEnabled == false && CloseWhenDisabled == true)
            {
                Close();
            }
        }

        /// <summary>
        /// Mirrors IsOpen and is what OpenCloseDynamically reads to choose a direction. It changes
        /// only after the layout step has finished.
        /// </summary>
        private bool opened = false;

        /// <summary>
        /// Opens the panel by animation without raising Opening, without setting IsOpening and
        /// without checking HasAnimation. It measures from the border element's own bounds: for a
        /// bottom of 800 and the default height of 145, the top moves to 655.
        /// </summary>
        async void SetMode()
        {
            var layoutHeight = ContentHeightOpened + HeaderHeight;

            if (opened == false)
            {
                HeaderSwipeGesture.Direction = SwipeDirection.Down;

                DBackdropContent.IsVisible = true;

                await Task.WhenAll(new System.Collections.Generic.List<Task>()
                                    {
                                       DBackdropViewName.LayoutTo(new Rectangle(DBackdropViewName.Bounds.X, DBackdropViewName.Bounds.Bottom - layoutHeight, DBackdropViewName.Bounds.Width, layoutHeight), AnimationSpeed, Easing.CubicOut),
                                       OpenButton.RotateTo(180, AnimationSpeed, Easing.SpringOut)
                                    });

                opened = true;
                IsOpen = true;
            }
        }

        /// <summary>
        /// The slide and the button rotation run at the same time and share one duration. The
        /// ContinueWith continuation may run off the UI thread, so IsOpening is reset through the
        /// main thread dispatcher.
        /// </summary>
        async Task AnimateLayout(double yPosition, double height, uint rotationAngle, Easing layoutEasing)
        {
            var newRect = new Rectangle(Bounds.X, yPosition, Bounds.Width, height);

            await Task.WhenAll(new System.Collections.Generic.List<Task>()
                                    {
                                       DBackdropViewName.LayoutTo(newRect, AnimationSpeed, layoutEasing),
                                       OpenButton.RotateTo(rotationAngle, AnimationSpeed, Easing.SpringOut)
                                    }).ContinueWith(n =>
                                    {
                                        Device.BeginInvokeOnMainThread(() => IsOpening = false);
                                    });
        }

        /// <summary>
        /// This method is async void so it can serve as a Command action and an event target. A
        /// caller gets control back at the first await, while IsOpen is still false.
        /// </summary>
        public async void Open()
        {
            if (IsOpen == false)
            {
                IsOpening = true;

                // The panel grows upward from its current bottom edge. If Bounds.Bottom is 800
                // with the default heights, OpenHeight is 145 and the new top is 655.
                OpenHeight = ContentHeightOpened + HeaderHeight;
                var newLayoutYPosition = Bounds.Bottom - OpenHeight;

                // Raised before any visual change, so handlers see the closed layout with
                // IsOpening already true.
                Opening?.Invoke(this, null);

                // Once the panel is open, a downward swipe on the header is the gesture that folds
                // it back.
                HeaderSwipeGesture.Direction = SwipeDirection.Down;

                // The content gets its full height and is made visible before the slide starts, so
                // it is revealed as the border grows and not popped in at the end.
                DBackdropContent.HeightRequest = ContentHeightOpened;
                DBackdropContent.IsVisible = true;

                if (HasAnimation == true)
                {
                    // Rotates to 180. Close rotates on to 360, so each open and close pair keeps
                    // turning the button the same way.
                    await AnimateLayout(newLayoutYPosition, OpenHeight, 180, Easing.CubicOut);
                }
                else
                {
                    // Without animation the final rectangle is applied at once, and IsOpening is
                    // cleared here because AnimateLayout is not called.
                    DBackdropViewName.Layout(new Rectangle(Bounds.X, newLayoutYPosition, Bounds.Width, OpenHeight));
                    OpenButton.Rotation = 180;

                    IsOpening = false;
                }

                opened = true;
                IsOpen = true;
            }
        }

        /// <summary>
        /// Same async void pattern as Open. IsOpen stays true until the shrink has finished.
        /// </summary>
        public async void Close()
        {
            if (IsOpen == true)
            {
                IsOpening = true;

                // Only the header strip stays in view. With a bottom of 800 and the default header
                // height of 45, the new top is 755 and the height is 45.
                var newLayoutYPosition = Bounds.Bottom - HeaderHeight;

                Closing?.Invoke(this, null);

                // When closed, an upward swipe on the header is the gesture that opens it.
                HeaderSwipeGesture.Direction = SwipeDirection.Up;

                if (HasAnimation == true)
                {
                    await AnimateLayout(newLayoutYPosition, HeaderHeight, 360, Easing.CubicIn);
                }
                else
                {
                    DBackdropViewName.Layout(new Rectangle(Bounds.X, newLayoutYPosition, Bounds.Width, HeaderHeight));
                    OpenButton.Rotation = 360;

                    IsOpening = false;
                }

                // The content is hidden only after the shrink, so it stays visible while the
                // border slides down over it.
                DBackdropContent.IsVisible = false;

                opened = false;
                IsOpen = false;
            }
        }

        /// <summary>
        /// The choice rests on opened, not IsOpen. Both change at the same point, at the end of
        /// Open or Close.
        /// </summary>
        public void OpenCloseDynamically()
        {
            if (opened == false)
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// ButtonTapped fires right after the toggle has started, before its animation is done.
        /// </summary>
        private void DBackdropViewButtonClicked(object sender, EventArgs e)
        {
            OpenCloseDynamically();

            ButtonTapped?.Invoke(this, null);
        }

        /// <summary>
        /// The flag gates only the built-in toggle. A HeaderSwipeCommand attached to the same
        /// recognizer runs whatever the flag says.
        /// </summary>
        private void HeaderSwipeGesture_Swiped(object sender, SwipedEventArgs e)
        {
            if (EnableHeaderSwipe == true)
            {
                OpenCloseDynamically();
            }
        }

        /// <summary>
        /// As with swipe, EnableHeaderDoubleTap gates the toggle but not a bound
        /// HeaderDoubleTapCommand.
        /// </summary>
        private void HeaderDoubleTapGesture_Tapped(object sender, EventArgs e)
        {
            if (EnableHeaderDoubleTap == true)
            {
                OpenCloseDynamically();
            }
        }
        #endregion
    }
}
