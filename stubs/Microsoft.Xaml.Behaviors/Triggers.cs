// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): only the members PrivoDor calls.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Expression = System.Linq.Expressions.Expression;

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

        public DependencyObject AssociatedObject { get; private set; }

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

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
                action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// Fires when the element raises the event named EventName, with the event's arguments.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", OnEventNameChanged));

        private static readonly MethodInfo OnEventMethod = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        private EventInfo _hookedEvent;
        private Delegate _handler;

        public EventTrigger()
        {
        }

        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttached()
        {
            HookEvent();
        }

        protected override void OnDetaching()
        {
            UnhookEvent();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            if (trigger.AssociatedObject == null)
                return;
            trigger.UnhookEvent();
            trigger.HookEvent();
        }

        private void HookEvent()
        {
            if (AssociatedObject == null || string.IsNullOrEmpty(EventName))
                return;
            EventInfo eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            if (eventInfo == null)
                throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {EventName}");

            // A handler of the event's own delegate type that hands its last argument on.
            ParameterExpression[] parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name))
                .ToArray();
            Expression eventArgs = parameters.Length > 0
                ? Expression.Convert(parameters[parameters.Length - 1], typeof(object))
                : Expression.Constant(null, typeof(object));
            Expression call = Expression.Call(Expression.Constant(this), OnEventMethod, eventArgs);
            _handler = Expression.Lambda(eventInfo.EventHandlerType, call, parameters).Compile();
            _hookedEvent = eventInfo;
            eventInfo.AddEventHandler(AssociatedObject, _handler);
        }

        private void UnhookEvent()
        {
            if (_hookedEvent != null && AssociatedObject != null)
                _hookedEvent.RemoveEventHandler(AssociatedObject, _handler);
            _hookedEvent = null;
            _handler = null;
        }

        private void OnEvent(object eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }

    public abstract class TriggerAction : Freezable, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
        }

        public void Detach()
        {
            AssociatedObject = null;
        }

        internal void CallInvoke(object parameter)
        {
            if (AssociatedObject != null)
                Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// Executes Command with CommandParameter, or with the event's arguments when
    /// PassEventArgsToCommand is set and no CommandParameter is given.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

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

        public bool PassEventArgsToCommand { get; set; }

        protected override void Invoke(object parameter)
        {
            ICommand command = Command;
            if (command == null)
                return;
            object commandParameter = CommandParameter ?? (PassEventArgsToCommand ? parameter : null);
            if (command.CanExecute(commandParameter))
                command.Execute(commandParameter);
        }
    }
}
