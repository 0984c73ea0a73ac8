// Stand-in for the MvvmCross.Plugin.Messenger package (not served here): only the members PrivoDor calls.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>
    /// Handed out by Subscribe. It keeps a weakly held handler alive; disposing it ends the
    /// subscription.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _unsubscribe;
        // Holds the handler so that a weak subscription lives as long as its token.
        private readonly object _handler;

        public MvxSubscriptionToken(Guid id, Action unsubscribe, object handler)
        {
            Id = id;
            _unsubscribe = unsubscribe;
            _handler = handler;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            _unsubscribe?.Invoke();
            _unsubscribe = null;
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        void Publish(MvxMessage message);
        void RequestPurgeAll();
    }

    /// <summary>
    /// Delivers a published message to the subscriptions of its exact type: Subscribe on the
    /// publisher's thread, SubscribeOnMainThread through the main-thread dispatcher. A sticky
    /// subscription is also handed the last message of its type published before it subscribed.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private sealed class Subscription
        {
            public Guid Id;
            public Type MessageType;
            public bool OnMainThread;
            public Action<object> StrongHandler;
            public WeakReference<Action<object>> WeakHandler;

            public Action<object> Handler
            {
                get
                {
                    if (StrongHandler != null)
                        return StrongHandler;
                    return WeakHandler.TryGetTarget(out Action<object> handler) ? handler : null;
                }
            }
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();
        private readonly Dictionary<Type, MvxMessage> _lastMessages = new Dictionary<Type, MvxMessage>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, isSticky, false);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false) where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, isSticky, true);
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, string tag, bool isSticky, bool onMainThread) where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));

            Action<object> handler = message => deliveryAction((TMessage)message);
            var subscription = new Subscription
            {
                Id = Guid.NewGuid(),
                MessageType = typeof(TMessage),
                OnMainThread = onMainThread,
            };
            if (reference == MvxReference.Strong)
                subscription.StrongHandler = handler;
            else
                subscription.WeakHandler = new WeakReference<Action<object>>(handler);

            MvxMessage last;
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out List<Subscription> list))
                    _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                list.Add(subscription);
                _lastMessages.TryGetValue(typeof(TMessage), out last);
            }

            if (isSticky && last != null)
                Deliver(subscription, handler, last);

            return new MvxSubscriptionToken(subscription.Id, () => Remove(typeof(TMessage), subscription.Id), handler);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            if (subscriptionToken != null)
                Remove(typeof(TMessage), subscriptionToken.Id);
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_lock)
            {
                if (_subscriptions.TryGetValue(messageType, out List<Subscription> list))
                    list.RemoveAll(s => s.Id == id);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            Publish((MvxMessage)message);
        }

        public void Publish(MvxMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            Type messageType = message.GetType();
            List<Subscription> targets;
            lock (_lock)
            {
                _lastMessages[messageType] = message;
                targets = _subscriptions.TryGetValue(messageType, out List<Subscription> list)
                    ? list.ToList()
                    : new List<Subscription>();
            }

            foreach (Subscription subscription in targets)
            {
                Action<object> handler = subscription.Handler;
                if (handler == null)
                {
                    // The token was collected: the weak subscription is gone.
                    Remove(messageType, subscription.Id);
                    continue;
                }
                Deliver(subscription, handler, message);
            }
        }

        private static void Deliver(Subscription subscription, Action<object> handler, MvxMessage message)
        {
            if (subscription.OnMainThread && Mvx.IoCProvider.CanResolve<IMvxMainThreadAsyncDispatcher>())
            {
                Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => handler(message));
                return;
            }
            handler(message);
        }

        /// <summary>
        /// Drops the weak subscriptions whose tokens were collected.
        /// </summary>
        public void RequestPurgeAll()
        {
            lock (_lock)
            {
                foreach (List<Subscription> list in _subscriptions.Values)
                    list.RemoveAll(s => s.Handler == null);
            }
        }
    }

    /// <summary>
    /// Registers the messenger hub as IMvxMessenger.
    /// </summary>
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
        }
    }
}
