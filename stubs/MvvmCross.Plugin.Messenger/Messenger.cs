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
        Weak
    }

    /// <summary>
    /// Handed out by Subscribe. It keeps the weakly held handler alive; disposing it ends the
    /// subscription.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _unsubscribe;
        // Holds the handler so that the weak subscription lives as long as its token.
        private readonly object _handler;

        internal MvxSubscriptionToken(Guid id, Action unsubscribe, object handler)
        {
            Id = id;
            _unsubscribe = unsubscribe;
            _handler = handler;
        }

        internal Guid Id { get; }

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
        void RequestPurgeAll();
    }

    /// <summary>
    /// Delivers a published message to the subscriptions of its exact type: Subscribe on the
    /// publisher's thread, SubscribeOnMainThread through the main-thread dispatcher. Handlers are
    /// held weakly (their token keeps them). PrivoDor subscribes with no tag and never sticky, so
    /// both are taken and not used.
    /// </summary>
    internal class MvxMessengerHub : IMvxMessenger
    {
        private sealed class Subscription
        {
            public Guid Id;
            public bool OnMainThread;
            public WeakReference<Action<object>> Handler;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false) where TMessage : MvxMessage
        {
            return Add(deliveryAction, false);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null, bool isSticky = false) where TMessage : MvxMessage
        {
            return Add(deliveryAction, true);
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, bool onMainThread) where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));

            Action<object> handler = message => deliveryAction((TMessage)message);
            var subscription = new Subscription
            {
                Id = Guid.NewGuid(),
                OnMainThread = onMainThread,
                Handler = new WeakReference<Action<object>>(handler),
            };

            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out List<Subscription> list))
                    _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                list.Add(subscription);
            }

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
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            Type messageType = message.GetType();
            List<Subscription> targets;
            lock (_lock)
            {
                targets = _subscriptions.TryGetValue(messageType, out List<Subscription> list)
                    ? list.ToList()
                    : new List<Subscription>();
            }

            foreach (Subscription subscription in targets)
            {
                if (!subscription.Handler.TryGetTarget(out Action<object> handler))
                {
                    // The token was collected: the weak subscription is gone.
                    Remove(messageType, subscription.Id);
                    continue;
                }
                if (subscription.OnMainThread)
                    Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => handler(message));
                else
                    handler(message);
            }
        }

        /// <summary>
        /// Drops the weak subscriptions whose tokens were collected.
        /// </summary>
        public void RequestPurgeAll()
        {
            lock (_lock)
            {
                foreach (List<Subscription> list in _subscriptions.Values)
                    list.RemoveAll(s => !s.Handler.TryGetTarget(out _));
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
