/*
 * A StackLayout that watches its own width and, when the width falls to or below a bindable
 * threshold, reports the crossing through an event and a command, then flips its orientation,
 * flipping back once it widens again. Every size change runs the same path: the handler updates
 * the switch state, then hands off to the orientation logic, with private flags making each
 * transition fire once. A command also lets callers toggle orientation by hand.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class DStack:StackLayout
    {
        public event OrientationChangeDelegate OrientationChanging;
        public event OrientationChangeDelegate OrientationChanged;
        public event OrientationChangeDelegate SizeSwitched;
        /// <summary>
        /// Last switch state that was reported, so SizeSwitched and the command run once per
        /// threshold crossing rather than on every resize.
        /// </summary>
        private bool switched;
        /// <summary>
        /// Set after the first orientation pass, so StartOrientation is captured only once.
        /// </summary>
        private bool started;
        /// <summary>
        /// True while the layout holds the orientation flipped by the narrow width, which stops
        /// further resizes within that range from toggling it again.
        /// </summary>
        private bool changed;

        public static readonly BindableProperty SizeSwitchedCommandProperty =
                    BindableProperty.Create(
                    nameof(SizeSwitchedCommand),
                    typeof(ICommand),
                    typeof(DStack), defaultBindingMode: BindingMode.TwoWay,
                    propertyChanged: (bindable, value, newValue) => { });

        public static readonly BindableProperty SizeSwitchedCommandParameterProperty =
            BindableProperty.Create(
            nameof(SizeSwitchedCommandParameter),
            typeof(object),
            typeof(DStack), defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { });

        /// <summary>
        /// Width threshold; at or below it the layout counts as in switch size, so with the default
        /// of zero only a width of zero or less qualifies.
        /// </summary>
        public static readonly BindableProperty SwitchElementsWidthProperty =
            BindableProperty.Create(
            nameof(SwitchElementsWidth),
            typeof(double),
            typeof(DStack), 0.0, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { });

        public static readonly BindableProperty SwitchElementsHeightProperty =
            BindableProperty.Create(
            nameof(SwitchElementsHeight),
            typeof(double),
            typeof(DStack), 0.0, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { });

        public static readonly BindableProperty IsInSwitchSizeProperty =
            BindableProperty.Create(
            nameof(IsInSwitchSize),
            typeof(bool),
            typeof(DStack), false, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { }
            );

        public static readonly BindableProperty CanChangeOrientationProperty =
            BindableProperty.Create(
            nameof(CanChangeOrientation),
            typeof(bool),
            typeof(DStack), true, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) => { }
            );

        public ICommand SizeSwitchedCommand
        {
            get { return (ICommand)GetValue(SizeSwitchedCommandProperty); }
            set { SetValue(SizeSwitchedCommandProperty, value); }
        }

        public object SizeSwitchedCommandParameter
        {
            get { return GetValue(SizeSwitchedCommandParameterProperty); }
            set { SetValue(SizeSwitchedCommandParameterProperty, value); }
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
        /// Recomputed from the width on every resize, hence the private setter: bindings can read
        /// it but not drive it.
        /// </summary>
        public bool IsInSwitchSize
        {
            get { return (bool)GetValue(IsInSwitchSizeProperty); }
            private set { SetValue(IsInSwitchSizeProperty, value); }
        }

        public bool CanChangeOrientation
        {
            get { return (bool)GetValue(CanChangeOrientationProperty); }
            set { SetValue(CanChangeOrientationProperty, value); }
        }

        /// <summary>
        /// Orientation to restore once the layout widens past the threshold; recorded on the first
        /// size change.
        /// </summary>
        public StackOrientation StartOrientation { get; private set; }

        public ICommand ChangeOrientationCommand { get; set; }

        public DStack()
        {
            SizeChanged += DStack_SizeChanged;
            ChangeOrientationCommand = new Command(ChangeOrientationComm);
        }

        /// <summary>
        /// Example with SwitchElementsWidth 400: a resize to 350 sets IsInSwitchSize and raises
        /// SizeSwitched once, a further shrink to 300 raises nothing, and growing to 500 clears the
        /// flag and raises SizeSwitched again, so handlers must read IsInSwitchSize to learn the
        /// direction.
        /// </summary>
        private void DStack_SizeChanged(object sender, EventArgs e)
        {
            if(Width <= SwitchElementsWidth)
            {
                IsInSwitchSize = true;
                if (!switched)
                {
                    SizeSwitched?.Invoke(this, null);
                    SizeSwitchedCommand?.Execute(SizeSwitchedCommandParameter);
                    switched = true;
                }
            }
            else
            {
                IsInSwitchSize = false;
                if (switched)
                {
                    SizeSwitched?.Invoke(this, null);
                    SizeSwitchedCommand?.Execute(SizeSwitchedCommandParameter);
                    switched = false;
                }
            }
            // Runs after IsInSwitchSize is updated because the orientation logic reads it.
            if (CanChangeOrientation)
            {
                ChangeOrientation();
            }
        }

        private void ChangeOrientation()
        {
            if (CanChangeOrientation)
            {
                // On the first pass StartOrientation ends up equal to the current orientation;
                // later passes leave it alone.
                if (Orientation != StartOrientation && !started)
                {
                    StartOrientation = Orientation;
                }
                started = true;
                // Flip only on entering the narrow range; the changed flag stops later resizes
                // inside it from toggling again.
                if (IsInSwitchSize && !changed)
                {
                    OrientationChanging?.Invoke(this, null);
                    switch (Orientation)
                    {
                        case StackOrientation.Horizontal:
                            Orientation = StackOrientation.Vertical;
                            break;
                        case StackOrientation.Vertical:
                            Orientation = StackOrientation.Horizontal;
                            break;
                    }
                    changed = true;
                    OrientationChanged?.Invoke(this, null);
                }
                // Any orientation differing from StartOrientation is reset here at the next resize
                // above the threshold, which also undoes a toggle made through
                // ChangeOrientationCommand.
                if (!IsInSwitchSize && (Orientation != StartOrientation))
                {
                    OrientationChanging?.Invoke(this, null);
                    Orientation = StartOrientation;
                    changed = false;
                    OrientationChanged?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Manual toggle that leaves StartOrientation and the changed flag untouched, so the size
        /// logic still restores the original orientation.
        /// </summary>
        private void ChangeOrientationComm()
        {
            if (CanChangeOrientation)
            {
                OrientationChanging?.Invoke(this, null);
                switch (Orientation)
                {
                    case StackOrientation.Horizontal:
                        Orientation = StackOrientation.Vertical;
                        break;
                    case StackOrientation.Vertical:
                        Orientation = StackOrientation.Horizontal;
                        break;
                }
                OrientationChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Events of this type are raised with null EventArgs, so handlers must not rely on e.
        /// </summary>
        public delegate void OrientationChangeDelegate(object sender, EventArgs e);
    }
}
