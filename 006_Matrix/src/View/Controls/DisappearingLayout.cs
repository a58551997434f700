/*
 * A content view shown and hidden by three commands, each passing its command parameter as the
 * sender. ManageVisibility first stores that parameter in Sender, whose change callback copies the
 * element's StyleId, AutomationId and ClassId into three string properties. It then sets IsVisible
 * and brings IsEnabled, IsTabStop and InputTransparent into line with the new visibility.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class DisappearingLayout : ContentView
    {
        public static readonly BindableProperty SenderProperty = BindableProperty.Create(
            propertyName: "Sender",
            returnType: typeof(object),
            declaringType: typeof(DisappearingLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The cast always succeeds because the property is declared on DisappearingLayout;
                // StyleId, AutomationId and ClassId are read only when Sender is an Element;
                // any other object leaves them null.
                DisappearingLayout layout = (DisappearingLayout)bindable;
                Element element = newValue as Element;

                layout.SenderName = element?.StyleId;
                layout.SenderAutomationId = element?.AutomationId;
                layout.SenderClassId = element?.ClassId;
            });

        /// <summary>
        /// Holds the StyleId of the last Element sender, or null. It is written by the Sender
        /// callback through the private setter.
        /// </summary>
        public static readonly BindableProperty SenderNameProperty = BindableProperty.Create(
            propertyName: "SenderName",
            returnType: typeof(string),
            declaringType: typeof(DisappearingLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        public static readonly BindableProperty SenderAutomationIdProperty = BindableProperty.Create(
            propertyName: "SenderAutomationId",
            returnType: typeof(string),
            declaringType: typeof(DisappearingLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        public static readonly BindableProperty SenderClassIdProperty = BindableProperty.Create(
            propertyName: "SenderClassId",
            returnType: typeof(string),
            declaringType: typeof(DisappearingLayout),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        /// <summary>
        /// These command properties have public setters, so callers can replace them. The
        /// constructor wires each one to a method that forwards the command parameter.
        /// </summary>
        public ICommand SwitchVisibilityCommand { get; set; }
        public ICommand AppearCommand { get; set; }
        public ICommand DisappearCommand { get; set; }

        public DisappearingLayout()
        {
            SwitchVisibilityCommand = new Command(SwitchVisibility);
            AppearCommand = new Command(Appear);
            DisappearCommand = new Command(Disappear);
        }

        /// <summary>
        /// Declared dynamic, but reads and writes go through the object-typed SenderProperty.
        /// </summary>
        public dynamic Sender
        {
            get => GetValue(SenderProperty);
            set => SetValue(SenderProperty, value);
        }

        public string SenderName
        {
            get => (string)GetValue(SenderNameProperty);
            private set => SetValue(SenderNameProperty, value);
        }

        public string SenderAutomationId
        {
            get => (string)GetValue(SenderAutomationIdProperty);
            private set => SetValue(SenderAutomationIdProperty, value);
        }

        public string SenderClassId
        {
            get => (string)GetValue(SenderClassIdProperty);
            private set => SetValue(SenderClassIdProperty, value);
        }

        /// <summary>
        /// An empty, whitespace or unrecognised command toggles visibility. "Appear" and
        /// "Disappear" act only when the state differs, so "Appear" on a visible layout leaves it
        /// visible.
        /// </summary>
        private void ManageVisibility(object sender, string command)
        {
            // Sender is assigned before any visibility check, so the id properties reflect the
            // caller even when visibility stays the same.
            Sender = sender;

            if (string.IsNullOrEmpty(command) || string.IsNullOrWhiteSpace(command) || (command != "Appear" && command != "Disappear"))
            {
                IsVisible = !IsVisible;
            }
            else if (!IsVisible && command == "Appear")
            {
                IsVisible = true;
            }
            else if (IsVisible && command == "Disappear")
            {
                IsVisible = false;
            }

            // Each follow-up property is written only on a mismatch, which avoids redundant change
            // notifications. When hidden, the layout ends up disabled and not a tab stop.
            if (IsEnabled != IsVisible)
            {
                IsEnabled = IsVisible;
            }

            if (IsTabStop != IsVisible)
            {
                IsTabStop = IsVisible;
            }

            // This is the inverse of visibility: a hidden layout lets input pass through to views
            // beneath it.
            if (InputTransparent == IsVisible)
            {
                InputTransparent = !IsVisible;
            }
        }

        private void SwitchVisibility(object sender)
        {
            // The empty string falls into the toggle branch of ManageVisibility.
            ManageVisibility(sender, "");
        }

        private void Appear(object sender)
        {
            ManageVisibility(sender, "Appear");
        }

        private void Disappear(object sender)
        {
            ManageVisibility(sender, "Disappear");
        }
    }
}
