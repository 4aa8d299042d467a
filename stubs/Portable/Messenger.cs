// Replaces MvvmCross 4's Messenger plugin (MvvmCross.Plugins.Messenger): delivers published messages to the current
// subscribers of their type, weakly or strongly held, on the main thread for SubscribeOnMainThread.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform.Core;

namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        /// <summary>
        /// The sender is discarded here; MvvmCross's MvxMessage keeps it as Sender.
        /// </summary>
        protected MvxMessage(object sender)
        {
        }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>Keeps a weak subscription's delivery action alive for as long as the subscriber keeps the token.</summary>
    public sealed class MvxSubscriptionToken
    {
        private readonly object _deliveryAction;

        internal MvxSubscriptionToken(object deliveryAction)
        {
            _deliveryAction = deliveryAction;
        }

        internal Guid Id { get; } = Guid.NewGuid();
    }

    public interface IMvxMessenger
    {
        /// <summary>
        /// Only main-thread subscription is offered; MvvmCross's messenger also has Subscribe and
        /// SubscribeOnThreadPoolThread.
        /// </summary>
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
        bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak) where TMessage : MvxMessage
        {
            var token = new MvxSubscriptionToken(deliveryAction);
            lock (_subscriptions)
            {
                List<Subscription> list;
                if (!_subscriptions.TryGetValue(typeof(TMessage), out list))
                    _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                list.Add(new Subscription(token, deliveryAction, reference));
            }
            return token;
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            lock (_subscriptions)
            {
                List<Subscription> list;
                if (_subscriptions.TryGetValue(typeof(TMessage), out list))
                    list.RemoveAll(s => s.TokenId == token.Id);
            }
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            return Live(typeof(TMessage)).Any();
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            foreach (var action in Live(typeof(TMessage)).Cast<Action<TMessage>>())
                MvxMainThreadDispatchingObject.Dispatch(() => action(message));
        }

        /// <summary>The delivery actions still alive for the type; the subscriptions whose subscriber is gone are dropped.</summary>
        private List<object> Live(Type messageType)
        {
            lock (_subscriptions)
            {
                List<Subscription> list;
                if (!_subscriptions.TryGetValue(messageType, out list))
                    return new List<object>();
                list.RemoveAll(s => s.Action == null);
                return list.Select(s => s.Action).Where(a => a != null).ToList();
            }
        }

        private class Subscription
        {
            private readonly object _strong;
            private readonly WeakReference _weak;

            public Subscription(MvxSubscriptionToken token, object action, MvxReference reference)
            {
                TokenId = token.Id;
                if (reference == MvxReference.Strong)
                    _strong = action;
                else
                    _weak = new WeakReference(action);
            }

            public Guid TokenId { get; private set; }
            public object Action { get { return _strong ?? _weak.Target; } }
        }
    }
}
