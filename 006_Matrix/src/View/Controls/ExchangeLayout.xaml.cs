/*
 * Stacks two content views and swaps which one is shown by fading one out and the other in. The
 * two template properties place caller-supplied views into the named MainContent and BranchContent
 * children, and the two visibility properties set those children's IsVisible.
 * ExchangeContentsCommand, created in the constructor, runs ExchangeContents. That method uses
 * AnimationSpeed and AnimationEasing for both fades and flips the private exchanged flag to
 * remember which side is showing.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExchangeLayout : ContentView
    {
        /// <summary>
        /// False while the main content is showing and true after a swap to the branch content;
        /// only ExchangeContents reads or writes it.
        /// </summary>
        private bool exchanged = false;

        /// <summary>
        /// The callback writes straight into the MainContent child, so it depends on
        /// InitializeComponent having created that child first.
        /// </summary>
        public static readonly BindableProperty MainContentTemplateProperty = BindableProperty.Create(
            "MainContentTemplate",
            typeof(Xamarin.Forms.View),
            typeof(ExchangeLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { ((ExchangeLayout)bindable).MainContent.Content = (Xamarin.Forms.View)newValue; }
        );

        public static readonly BindableProperty BranchContentTemplateProperty = BindableProperty.Create(
            "BranchContentTemplate",
            typeof(Xamarin.Forms.View),
            typeof(ExchangeLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { ((ExchangeLayout)bindable).BranchContent.Content = (Xamarin.Forms.View)newValue; }
        );

        /// <summary>
        /// The defaults start with main shown and branch hidden; the callbacks run only on a
        /// change, so these defaults themselves are not pushed to the children.
        /// </summary>
        public static readonly BindableProperty MainContentVisibilityProperty = BindableProperty.Create(
            "MainContentVisibility",
            typeof(bool),
            typeof(ExchangeLayout),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { ((ExchangeLayout)bindable).MainContent.IsVisible = (bool)newValue; }
        );

        public static readonly BindableProperty BranchContentVisibilityProperty = BindableProperty.Create(
            "BranchContentVisibility",
            typeof(bool),
            typeof(ExchangeLayout),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { ((ExchangeLayout)bindable).BranchContent.IsVisible = (bool)newValue; }
        );

        /// <summary>
        /// Used as the length in milliseconds of each FadeTo call, so one swap takes about twice
        /// this value, 200 ms at the default of 100.
        /// </summary>
        public static readonly BindableProperty AnimationSpeedProperty = BindableProperty.Create(
            "AnimationSpeed",
            typeof(uint),
            typeof(ExchangeLayout),
            defaultValue: (uint)100,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { }
        );

        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.Create(
            "AnimationEasing",
            typeof(Easing),
            typeof(ExchangeLayout),
            defaultValue: Easing.Linear,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { }
        );

        public static readonly BindableProperty ExchangeContentsCommandProperty = BindableProperty.Create(
            nameof(ExchangeContentsCommand),
            typeof(ICommand),
            typeof(ExchangeLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { }
        );

        public Xamarin.Forms.View MainContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(MainContentTemplateProperty); }
            set { SetValue(MainContentTemplateProperty, value); }
        }

        public Xamarin.Forms.View BranchContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(BranchContentTemplateProperty); }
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

        public ICommand ExchangeContentsCommand
        {
            get { return (ICommand)GetValue(ExchangeContentsCommandProperty); }
            set { SetValue(ExchangeContentsCommandProperty, value); }
        }

        public ExchangeLayout()
        {
            InitializeComponent();
            // Because the property's binding mode is TwoWay, the command created here can be
            // pushed back to a bound source, such as a view model, which can then trigger the
            // swap.
            ExchangeContentsCommand = new Command(ExchangeContents);
        }

        private async void ExchangeContents()
        {
            // Order matters: the visible side fades to 0 before the visibility flags swap, and
            // only then does the other side fade to 1, so the two never show together.
            if (!exchanged)
            {
                await MainContent.FadeTo(0, AnimationSpeed, AnimationEasing);
                MainContentVisibility = false;
                BranchContentVisibility = true;
                await BranchContent.FadeTo(1, AnimationSpeed, AnimationEasing);
                // The flag flips only after both awaits finish, so the next run of the command
                // takes the opposite branch.
                exchanged = true;
            }
            else
            {
                await BranchContent.FadeTo(0, AnimationSpeed, AnimationEasing);
                BranchContentVisibility = false;
                MainContentVisibility = true;
                // MainContent was left at opacity 0 by the earlier swap, so this fade restores it
                // to full opacity.
                await MainContent.FadeTo(1, AnimationSpeed, AnimationEasing);
                exchanged = false;
            }
        }
    }
}
