// Stand-in for Xamarin.Forms.BehaviorsPack: EventToCommandBehavior runs its command with its parameter when the named event of the view it is attached to fires.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.Forms.BehaviorsPack
{
    /// <summary>
    /// Subscribes by reflection to the event named by EventName on the attached view, and runs
    /// Command with CommandParameter when that event fires and CanExecute allows it. The behavior's
    /// binding context follows the view's, so its bindings resolve against the view's context.
    /// </summary>
    public abstract class ReceiveNotificationBehavior<TView, TArgs> : Behavior<TView> where TView : BindableObject
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(ReceiveNotificationBehavior<TView, TArgs>));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
    }

    public class EventToCommandBehavior : ReceiveNotificationBehavior<VisualElement, EventArgs>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        VisualElement associated;
        EventInfo eventInfo;
        Delegate handler;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            associated = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"EventToCommandBehavior: Can't find any event named '{EventName}' on attached type");
            handler = GetType().GetRuntimeMethod(nameof(OnEvent), new[] { typeof(object), typeof(EventArgs) }).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            associated = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = associated.BindingContext;

        public void OnEvent(object sender, EventArgs e)
        {
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }
}
