/*
 * Runs up to two commands, each with its own parameter, when the control raises Clicked. Four
 * attached properties let XAML or bindings set the commands and parameters. Their change callbacks
 * copy each new value into a matching plain property on the control, and the Clicked handler reads
 * only those plain properties. FirstCommand runs before LastCommand, and each is skipped when it
 * is null or when CanExecute with its parameter returns false.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class ButtonCommandExtension : DOverButton
    {
        /// <summary>
        /// These attached properties can be set on any BindableObject, but their callbacks act only
        /// when the target is a ButtonCommandExtension.
        /// </summary>
        public static readonly BindableProperty FirstCommandProperty = BindableProperty.CreateAttached("FirstCommand", typeof(ICommand), typeof(ButtonCommandExtension), default(ICommand), BindingMode.Default, propertyChanged: OnFirstCommandPropertyChanged);
        public static readonly BindableProperty FirstCommandParameterProperty = BindableProperty.CreateAttached("FirstCommandParameter", typeof(object), typeof(ButtonCommandExtension), default(object), BindingMode.Default, propertyChanged: OnFirstCommandParameterPropertyChanged);
        public static readonly BindableProperty LastCommandProperty = BindableProperty.CreateAttached("LastCommand", typeof(ICommand), typeof(ButtonCommandExtension), default(ICommand), BindingMode.Default, propertyChanged: OnLastCommandPropertyChanged);
        public static readonly BindableProperty LastCommandParameterProperty = BindableProperty.CreateAttached("LastCommandParameter", typeof(object), typeof(ButtonCommandExtension), default(object), BindingMode.Default, propertyChanged: OnLastCommandParameterPropertyChanged);

        public ButtonCommandExtension()
        {
            Clicked += ButtonCommandExtension_Clicked;
        }

        /// <summary>
        /// The two checks are independent. If FirstCommand's CanExecute returns false and
        /// LastCommand's returns true, only LastCommand executes. An exception thrown by
        /// FirstCommand stops LastCommand from running.
        /// </summary>
        private void ButtonCommandExtension_Clicked(object sender, EventArgs e)
        {

            if (FirstCommand != null && FirstCommand.CanExecute(FirstCommandParameter))
            {
                FirstCommand.Execute(FirstCommandParameter);
            }
            if (LastCommand != null && LastCommand.CanExecute(LastCommandParameter))
            {
                LastCommand.Execute(LastCommandParameter);
            }
        }

        /// <summary>
        /// Static Get/Set pair used by the attached-property syntax; it reads the stored attached
        /// value, not the FirstCommand property.
        /// </summary>
        public static ICommand GetFirstCommand(BindableObject obj)
        {
            return (ICommand)obj.GetValue(FirstCommandProperty);
        }
        public static void SetFirstCommand(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(FirstCommandProperty, value);
        }
        private static void OnFirstCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as ButtonCommandExtension;
            if (ctrl == null)
            {
                return;
            }
            // Only this copy is read on click. Assigning FirstCommand directly leaves the attached
            // property's value unchanged.
            ctrl.FirstCommand = (ICommand)newValue;
        }
        public static object GetFirstCommandParameter(BindableObject obj)
        {

            return obj.GetValue(FirstCommandParameterProperty);
        }

        public static void SetFirstCommandParameter(BindableObject bindable, object value)
        {
            bindable.SetValue(FirstCommandParameterProperty, value);
        }

        private static void OnFirstCommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as ButtonCommandExtension;
            if (ctrl == null)
            {
                return;
            }
            ctrl.FirstCommandParameter = newValue;
        }
        /// <summary>
        /// Set either directly or by the attached FirstCommand callback; the click handler reads
        /// this value.
        /// </summary>
        public ICommand FirstCommand { get; set; }
        public object FirstCommandParameter { get; set; }

        /// <summary>
        /// Mirrors the FirstCommand accessors for the command that runs second.
        /// </summary>
        public static ICommand GetLastCommand(BindableObject obj)
        {
            return (ICommand)obj.GetValue(LastCommandProperty);
        }
        public static void SetLastCommand(BindableObject bindable, ICommand value)
        {
            bindable.SetValue(LastCommandProperty, value);
        }
        private static void OnLastCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as ButtonCommandExtension;
            if (ctrl == null)
            {
                return;
            }
            ctrl.LastCommand = (ICommand)newValue;
        }
        public static object GetLastCommandParameter(BindableObject obj)
        {

            return obj.GetValue(LastCommandParameterProperty);
        }

        public static void SetLastCommandParameter(BindableObject bindable, object value)
        {
            bindable.SetValue(LastCommandParameterProperty, value);
        }

        /// <summary>
        /// A null newValue clears the parameter, so LastCommand is then checked and executed with
        /// null.
        /// </summary>
        private static void OnLastCommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as ButtonCommandExtension;
            if (ctrl == null)
            {
                return;
            }
            ctrl.LastCommandParameter = newValue;
        }
        /// <summary>
        /// Runs after FirstCommand on the same click, whether or not FirstCommand ran.
        /// </summary>
        public ICommand LastCommand { get; set; }
        public object LastCommandParameter { get; set; }
    }
}
