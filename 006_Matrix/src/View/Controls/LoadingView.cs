/*
 * Shows an Image centered over a black, semi-transparent BoxView in a single Grid cell, and spins
 * the image through 0–360 degrees. Each bindable property feeds a setter that creates the image or
 * backdrop on first use and then updates it. The constructor builds the layout through InitView,
 * creates the two commands and, because AutoStart defaults to true, starts the spin at once.
 * StartAnimation builds one Animation through SetAnimation and caches it, sets the _canRepeat
 * flag, and commits the animation under a fixed name. The repeat callback reads that flag, so the
 * spin keeps looping until StopAnimation clears the flag and aborts the animation by that name.
 */
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class LoadingView : ContentView, IDisposable
    {
        #region Bindable Properties

        public static readonly BindableProperty AutoStartProperty =
            BindableProperty
               .Create(nameof(AutoStart), typeof(bool), typeof(LoadingView), true
                , defaultBindingMode: BindingMode.TwoWay
                , propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        // Only a change to false has an effect here: it stops the spin. Setting it
                        // back to true doesn't restart it; StartAnimationCommand does.
                        if (!(bool)newValue)
                        {
                            ((LoadingView)bindable).StopAnimation();
                        }
                    });

        /// <summary>
        /// Passed to Commit as the length in milliseconds of one full turn. The default of 5000
        /// gives one rotation every five seconds. Zero stops the spin. Any other new value is used
        /// only on the next start.
        /// </summary>
        public static readonly BindableProperty AnimationSpeedProperty =
            BindableProperty
               .Create(nameof(AnimationSpeed), typeof(int), typeof(LoadingView), 5000
                , defaultBindingMode: BindingMode.TwoWay
                , propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        var element = (LoadingView)bindable;

                        if ((int)newValue == 0)
                        {
                            element.StopAnimation();
                        }
                    });

        /// <summary>
        /// The default source is created once, in the static initializer. Every LoadingView that
        /// leaves IconSource unset shares that same ImageSource instance.
        /// </summary>
        public static readonly BindableProperty IconSourceProperty =
            BindableProperty
               .Create(nameof(IconSource), typeof(ImageSource), typeof(LoadingView),
                       ImageSource.FromFile("Images\\Matrix.png")
                , defaultBindingMode: BindingMode.TwoWay
                , propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        ((LoadingView)bindable).SetLoadingIcon((ImageSource)newValue);
                    });

        /// <summary>
        /// Applied to both height and width, so the icon is asked for as a square, 250 by 250 by
        /// default.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty =
            BindableProperty
               .Create(nameof(IconSize), typeof(double), typeof(LoadingView), 250.0
                , defaultBindingMode: BindingMode.TwoWay
                , propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        ((LoadingView)bindable).SetIconSize((double)newValue);
                    });

        /// <summary>
        /// Opacity of the black backdrop. At the default 0.4, whatever lies behind the view stays
        /// partly visible.
        /// </summary>
        public static readonly BindableProperty BackgroundOpacityProperty =
            BindableProperty
               .Create(nameof(BackgroundOpacity), typeof(double), typeof(LoadingView), 0.4
                , defaultBindingMode: BindingMode.TwoWay
                , propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        ((LoadingView)bindable).SetBackgroundOpacity((double)newValue);
                    });

        #endregion Bindable Properties

        #region Properties

        /// <summary>
        /// Lets bindings reach the protected StartAnimation and StopAnimation. Both commands are
        /// created in the constructor.
        /// </summary>
        public Command StartAnimationCommand { get; protected set; }

        public Command StopAnimationCommand { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this animation
        /// should automatically start when added to the
        /// view hierarchy
        /// </summary>
        public bool AutoStart
        {
            get => (bool)GetValue(AutoStartProperty);

            set => SetValue(AutoStartProperty, value);
        }

        public int AnimationSpeed
        {
            get => (int)GetValue(AnimationSpeedProperty);

            set => SetValue(AnimationSpeedProperty, value);
        }

        /// <summary>
        /// Holds the animation that SetAnimation last built.
        /// </summary>
        internal Animation _mainAnimation { get; set; }

        /// <summary>
        /// Read by the repeat callback after each turn. True makes the rotation run again; false
        /// lets it end.
        /// </summary>
        internal bool _canRepeat { get; set; }

        private Image _loadingIcon { get; set; }

        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        private BoxView _background { get; set; }

        public double BackgroundOpacity
        {
            get => (double)GetValue(BackgroundOpacityProperty);

            set => SetValue(BackgroundOpacityProperty, value);
        }

        /// <summary>
        /// Cached by StartAnimation so that later starts reuse one Animation. It stays null while
        /// the icon has no source.
        /// </summary>
        public Animation CurrentAnimation { get; protected set; }

        private Grid _mainGrid { get; set; }
        #endregion Properties
        #region Constructor
        public LoadingView()
        {
            // Must run before StartAnimation, because it creates the image that SetAnimation
            // checks and rotates.
            InitView();

            this.StartAnimationCommand = new Command(() =>
                                                     {
                                                         StartAnimation();
                                                     });

            this.StopAnimationCommand = new Command(() =>
                                                    {
                                                        StopAnimation();
                                                    });

            // No XAML or binding has set AutoStart yet at this point, so this sees the default of
            // true.
            if (AutoStart)
            {
                StartAnimation();
            }
        }
        #endregion Constructor
        /// <summary>
        /// The three setters create the image and backdrop on first use. The Grid is reused and
        /// cleared so that repeated calls don't add the same two views twice.
        /// </summary>
        internal void InitView()
        {
            SetLoadingIcon(this.IconSource);
            SetIconSize(this.IconSize);
            SetBackgroundOpacity(this.BackgroundOpacity);

            _mainGrid = _mainGrid ?? new Grid();

            this._mainGrid.Children.Clear();

            // The backdrop is added before the icon, so in the shared cell the icon is drawn on
            // top of it.
            this._mainGrid.Children.Add(_background);
            this._mainGrid.Children.Add(_loadingIcon);
            this.Content = this._mainGrid;
        }
        internal Image InitLoadingIcon()
        {
            var icon = this._loadingIcon;

            icon = icon ?? new Image
                               {
                                   HorizontalOptions = LayoutOptions.Center,
                                   VerticalOptions   = LayoutOptions.Center
                               };

            this._loadingIcon = icon;
            return this._loadingIcon;
        }
        internal void SetLoadingIcon(ImageSource iconSource)
        {
            var image = this.InitLoadingIcon();
            image.Source = iconSource;
        }
        internal void SetIconSize(double size)
        {
            var image = this.InitLoadingIcon();

            image.HeightRequest = size;
            image.WidthRequest  = size;
        }
        internal BoxView InitBackground()
        {
            var background = this._background;

            // Black backdrop, created once. SetBackgroundOpacity makes it see-through.
            background = background ?? new BoxView { BackgroundColor = Color.Black };

            this._background = background;
            return this._background;
        }
        internal void SetBackgroundOpacity(double backgroundOpacity)
        {
            var background = this.InitBackground();

            background.Opacity = backgroundOpacity;
        }
        internal Animation SetAnimation()
        {
            Animation result = null;

            // With no source there is nothing to spin. It returns null, and StartAnimation then
            // stops.
            if (this._loadingIcon.Source == null)
            {
                return result;
            }

            // Maps animation progress from 0 to 1 onto a rotation of 0 to 360 degrees. Halfway
            // through a turn, the icon is at 180 degrees.
            result = new Animation(a =>
                                   {
                                       _loadingIcon.Rotation = a;
                                   }, 0, 360);

            this._mainAnimation = result;

            return result;
        }

        public void Animate(Animation animation, int duration)
        {
            if (animation is null)
            {
                return;
            }

            // A negative duration makes Convert.ToUInt32 throw OverflowException. The value is
            // passed as Commit's length in milliseconds, so 5000 makes one turn last five seconds.
            uint timesTobeRepeated = Convert.ToUInt32(duration);
            // 16 is the frame interval in milliseconds, about 60 frames a second. The name is the
            // same one StopAnimation aborts.
            animation.Commit(this, "LoadingViewCurrentAnimation", 16, timesTobeRepeated, repeat: () => CanRepeat(), finished: (dblPar, blPar) => OnAnimationEnd());
        }

        private void OnAnimationEnd()
        {
        }

        private bool CanRepeat()
        {
            return _canRepeat;
        }

        protected async void StartAnimation()
        {
            if (this.CurrentAnimation is null)
            {
                this.CurrentAnimation = SetAnimation();
            }

            if (this.CurrentAnimation is null)
            {
                return;
            }

            // Set before the commit so that the first repeat check, at the end of the first turn,
            // sees true and loops.
            _canRepeat = true;
            Animate(CurrentAnimation, AnimationSpeed);
        }

        protected void StopAnimation()
        {
            // The flag is cleared first so the repeat callback returns false. The named animation
            // is then aborted so the current turn ends too.
            _canRepeat = false;
            this.AbortAnimation("LoadingViewCurrentAnimation");
            this.AbortAnimation("LoadingViewCurrentAnimation");
        }

        public void Dispose()
        {
            StopAnimation();
            // Lets go of the image this view created and styled.
            this._loadingIcon = null;
        }
    }
}
