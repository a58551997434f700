/*
 * A Xamarin.Forms content view that holds two child views, a main one and a branch one, and shows
 * one of them depending on its own size. On every size change, SwitchElements compares the current
 * width or height, chosen by SwitchBy, with a threshold. It raises OnMainToBranch or
 * OnBranchToMain, then fades one child out and the other in. The templates and visibility flags
 * are bindable properties whose change callbacks write straight into the MainContent and
 * BranchContent hosts built by InitializeComponent. Animation length and easing are read fresh at
 * each switch.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    using View = Xamarin.Forms.View;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DLayoutAdapter : ContentView
    {
        public View MainContentTemplate
        {
            get { return (View)GetValue(MainContentTemplateProperty); }
            set { SetValue(MainContentTemplateProperty, value); }
        }
        public View BranchContentTemplate
        {
            get { return (View)GetValue(BranchContentTemplateProperty); }
            set { SetValue(BranchContentTemplateProperty, value); }
        }
        public bool MainContentVisibility
        {
            get { return (bool)GetValue(MainContentVisibilityProperty); }
            set { SetValue(MainContentVisibilityProperty, value); }
        }
        public bool BranchContentVisibility
        {
            get { return (bool)GetValue(BranchContentVisibilityProperty); }
            set { SetValue(BranchContentVisibilityProperty, value); }
        }

        public uint AnimationSpeed
        {
            get { return (uint)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }
        public Easing AnimationEasing
        {
            get { return (Easing)GetValue(AnimationEasingProperty); }
            set { SetValue(AnimationEasingProperty, value); }
        }

        public event OnSwitchDelegate OnMainToBranch;
        public event OnSwitchDelegate OnBranchToMain;
        public delegate void OnSwitchDelegate(object sender, EventArgs e);


        public DLayoutAdapter()
        {
            InitializeComponent();

            // These copy whatever the properties hold at construction, which are the null
            // defaults. Values assigned later reach the hosts through the propertyChanged
            // callbacks in the region below.
            MainContent.Content = MainContentTemplate;
            BranchContent.Content = BranchContentTemplate;

            // The choice is re-evaluated on every resize, even when the side shown does not
            // change, so the matching event fires again each time.
            this.SizeChanged += SwitchElements;
        }

        public enum SwitchElementsMode
        {
            Height,
            Width
        }

        public double SwitchElementsWidth
        {
            get { return (double)GetValue(SwitchElementsWidthProperty); }
            set { SetValue(SwitchElementsWidthProperty, value); }
        }

        public double SwitchElementsHeight
        {
            get { return (double)GetValue(SwitchElementsHeightProperty); }
            set { SetValue(SwitchElementsHeightProperty, value); }
        }



        /// <summary>
        /// This is a plain property, not a bindable one, and it defaults to Width. Changing it
        /// takes effect only at the next size change.
        /// </summary>
        public SwitchElementsMode SwitchBy { get; set; } = SwitchElementsMode.Width;

        /// <summary>
        /// The FadeTo tasks are started but not awaited, so the visibility flags change at once
        /// while the fades run. The comparison is inclusive: with SwitchElementsWidth 600, a width
        /// of 600 or 500 shows the branch and 601 shows the main view. With the default threshold
        /// of 0, the branch is chosen only when the size is 0 or less.
        /// </summary>
        async void SwitchElements(object sender, EventArgs e)
        {
            switch (SwitchBy)
            {
                case SwitchElementsMode.Height:
                    if (this.Height <= SwitchElementsHeight)
                    {
                        // The event is raised before any animation starts, and its EventArgs is
                        // null.
                        OnMainToBranch?.Invoke(this, null);
                        MainContent.FadeTo(0, AnimationSpeed, AnimationEasing);
                        // Through the property callback this sets MainContent.IsVisible to false
                        // right away, so the outgoing view is hidden without waiting for its fade
                        // to finish.
                        MainContentVisibility = false;

                        BranchContentVisibility = true;
                        // Fading to opacity 1 restores a branch whose opacity was left at 0 by an
                        // earlier fade-out.
                        BranchContent.FadeTo(1, AnimationSpeed, AnimationEasing);

                    }
                    else
                    {
                        OnBranchToMain?.Invoke(this, null);
                        BranchContent.FadeTo(0, AnimationSpeed, AnimationEasing);
                        BranchContentVisibility = false;

                        MainContentVisibility = true;
                        MainContent.FadeTo(1, AnimationSpeed, AnimationEasing);
                    }
                    break;

                // This mirrors the Height case, with the width tested against SwitchElementsWidth.
                case SwitchElementsMode.Width:
                    if (this.Width <= SwitchElementsWidth)
                    {
                        OnMainToBranch?.Invoke(this, null);
                        MainContent.FadeTo(0, AnimationSpeed, AnimationEasing);
                        MainContentVisibility = false;

                        BranchContentVisibility = true;
                        BranchContent.FadeTo(1, AnimationSpeed, AnimationEasing);
                    }
                    else
                    {
                        OnBranchToMain?.Invoke(this, null);
                        BranchContent.FadeTo(0, AnimationSpeed, AnimationEasing);
                        BranchContentVisibility = false;

                        MainContentVisibility = true;
                        MainContent.FadeTo(1, AnimationSpeed, AnimationEasing);
                    }
                    break;
            }
        }

        #region BindableProperties Declaration
        /// <summary>
        /// Assigning the template replaces the host's Content directly. A null value empties the
        /// host.
        /// </summary>
        public static readonly BindableProperty MainContentTemplateProperty =
            BindableProperty.Create(nameof(MainContentTemplate), typeof(View), typeof(DLayoutAdapter), default(View), BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => ((DLayoutAdapter)bindable).MainContent.Content = (View)newValue);

        public static readonly BindableProperty BranchContentTemplateProperty =
            BindableProperty.Create(nameof(BranchContentTemplate), typeof(View), typeof(DLayoutAdapter), default(View), BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => ((DLayoutAdapter)bindable).BranchContent.Content = (View)newValue);

        /// <summary>
        /// With these defaults, main visible and branch hidden, the main view shows until the first
        /// size change decides otherwise.
        /// </summary>
        public static readonly BindableProperty MainContentVisibilityProperty =
            BindableProperty.Create(nameof(MainContentVisibility), typeof(bool), typeof(DLayoutAdapter), true, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => ((DLayoutAdapter)bindable).MainContent.IsVisible = (bool)newValue);

        public static readonly BindableProperty BranchContentVisibilityProperty =
            BindableProperty.Create(nameof(BranchContentVisibility), typeof(bool), typeof(DLayoutAdapter), false, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => ((DLayoutAdapter)bindable).BranchContent.IsVisible = (bool)newValue);

        /// <summary>
        /// The default FadeTo length is 200 ms. The empty callbacks mean a new value is only picked
        /// up by the next switch.
        /// </summary>
        public static readonly BindableProperty AnimationSpeedProperty =
            BindableProperty.Create(nameof(AnimationSpeed), typeof(uint), typeof(DLayoutAdapter), (uint)200, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { });

        public static readonly BindableProperty AnimationEasingProperty =
            BindableProperty.Create(nameof(AnimationEasing), typeof(Easing), typeof(DLayoutAdapter), Easing.Linear, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { });

        /// <summary>
        /// Both thresholds default to 0, so the branch view stays hidden unless a threshold is set.
        /// </summary>
        public static readonly BindableProperty SwitchElementsWidthProperty =
            BindableProperty.Create(nameof(SwitchElementsWidth), typeof(double), typeof(DLayoutAdapter), (double)0, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { });

        public static readonly BindableProperty SwitchElementsHeightProperty =
            BindableProperty.Create(nameof(SwitchElementsHeight), typeof(double), typeof(DLayoutAdapter), (double)0, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { });
        #endregion
    }
}
