/*
 * A BoxView that passes one tap on to three kinds of handler in turn. First comes a delegate, then
 * a single command with its own parameter, then every entry of a command list, each with its own
 * command and parameter. TapGestureRecognizer_Tapped is the entry point for the tap. The
 * constructor makes sure the list exists, so entries can be added to it straight away.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShadowField : BoxView
    {
        public delegate void TapDelegate(Object sender, EventArgs e);

        public static readonly BindableProperty TappedProperty =
            BindableProperty.Create
            (
                "Tapped",
                typeof(TapDelegate),
                typeof(ShadowField),
                default(TapDelegate),
                propertyChanged: (bindable, oldValue, newValue) => { }
            );

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create
            (
                "TapCommand",
                typeof(ICommand),
                typeof(ShadowField),
                default(ICommand),
                propertyChanged: (bindable, oldValue, newValue) => { }
            );

        public static readonly BindableProperty TapCommandParameterProperty =
            BindableProperty.Create
            (
                "TapCommandParameter",
                typeof(object),
                typeof(ShadowField),
                default(object),
                propertyChanged: (bindable, oldValue, newValue) => { }
            );

        /// <summary>
        /// Registered with a null default; the constructor swaps null for a new empty collection,
        /// so each instance gets its own list instead of sharing one.
        /// </summary>
        public static readonly BindableProperty TapCommandsListProperty =
            BindableProperty.Create
            (
                "TapCommandsList",
                typeof(ObservableCollection<NewCommand>),
                typeof(ShadowField),
                default(ObservableCollection<NewCommand>),
                propertyChanged: (bindable, oldValue, newValue) => { }
            );

        public TapDelegate Tapped
        {
            get { return (TapDelegate)GetValue(TappedProperty); }
            set { SetValue(TappedProperty, value); }
        }

        public ICommand TapCommand
        {
            get { return (ICommand)GetValue(TapCommandProperty); }
            set { SetValue(TapCommandProperty, value); }
        }

        public Object TapCommandParameter
        {
            get { return GetValue(TapCommandParameterProperty); }
            set { SetValue(TapCommandParameterProperty, value); }
        }

        public ObservableCollection<NewCommand> TapCommandsList
        {
            get { return (ObservableCollection<NewCommand>)GetValue(TapCommandsListProperty); }
            set { SetValue(TapCommandsListProperty, value); }
        }

        public ShadowField()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so a list set during initialization is kept; only a
            // null is replaced.
            TapCommandsList = TapCommandsList ?? new ObservableCollection<NewCommand>();
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Subscribers receive this control as sender and null rather than the gesture's event
            // arguments.
            Tapped?.Invoke(this, null);
            // A null command is skipped. TapCommandParameter is passed as it is, even when unset
            // and null.
            TapCommand?.Execute(TapCommandParameter);

            // The public setter or a binding can set the list back to null after construction, so
            // it is checked again on every tap.
            if (TapCommandsList == null) return;

            foreach (var command in TapCommandsList)
            {
                // Entries run in collection order, each with its own parameter, and an entry whose
                // Command is null is passed over.
                command.Command?.Execute(command.CommandParameter);
            }
        }
    }
}
