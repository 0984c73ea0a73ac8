// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): only the members PrivoDor calls.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Runs its Actions when it fires.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            Actions.Detach();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected void InvokeActions()
        {
            foreach (TriggerAction action in Actions)
                action.CallInvoke();
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// Fires when the element raises the event named EventName (set in XAML before the trigger is
    /// attached).
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        private static readonly MethodInfo OnEventMethod = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        private EventInfo _hookedEvent;
        private Delegate _handler;

        public string EventName { get; set; }

        protected override void OnAttached()
        {
            _hookedEvent = AssociatedObject.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {EventName}");
            // (object sender, XxxEventArgs e) handlers bind to OnEvent(object, EventArgs).
            _handler = Delegate.CreateDelegate(_hookedEvent.EventHandlerType, this, OnEventMethod);
            _hookedEvent.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            _hookedEvent?.RemoveEventHandler(AssociatedObject, _handler);
            _hookedEvent = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions();
        }
    }

    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        private DependencyObject _associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
        }

        public void Detach()
        {
            _associatedObject = null;
        }

        internal void CallInvoke()
        {
            if (_associatedObject != null)
                Invoke();
        }

        protected abstract void Invoke();

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// Executes Command when the trigger fires.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void Invoke()
        {
            ICommand command = Command;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
