using System.Windows.Input;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    /// <summary>
    /// One entry of a control's commands list (TapCommandsList, ToggledCommandsList, ...): a bindable command with its parameter.
    /// </summary>
    public class NewCommand : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NewCommand));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(NewCommand));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
