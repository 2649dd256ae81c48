// Stand-in for Prism 6's Prism.Events (Prism is not served): the event aggregator and the pub/sub events this program uses.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var found))
                {
                    found = new TEventType();
                    events[typeof(TEventType)] = found;
                }

                return (TEventType)found;
            }
        }
    }

    public class SubscriptionToken
    {
    }

    /// <summary>Holds the subscribers of one event; a subscriber is kept by a weak reference unless it asked to be kept alive.</summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        protected SubscriptionToken InternalSubscribe(Delegate action, bool keepSubscriberReferenceAlive)
        {
            var subscription = new Subscription(action, keepSubscriberReferenceAlive);
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        /// <summary>The live subscribers, in subscription order; dead weak subscribers are dropped.</summary>
        protected List<Delegate> GetLiveActions()
        {
            lock (subscriptions)
            {
                var actions = new List<Delegate>();
                subscriptions.RemoveAll(s =>
                {
                    var action = s.GetAction();
                    if (action != null)
                    {
                        actions.Add(action);
                    }

                    return action == null;
                });
                return actions;
            }
        }

        private sealed class Subscription
        {
            private readonly Delegate strongAction;
            private readonly WeakReference target;
            private readonly System.Reflection.MethodInfo method;
            private readonly Type delegateType;

            public Subscription(Delegate action, bool keepAlive)
            {
                if (keepAlive || action.Target == null)
                {
                    strongAction = action;
                }
                else
                {
                    target = new WeakReference(action.Target);
                    method = action.Method;
                    delegateType = action.GetType();
                }
            }

            public SubscriptionToken Token { get; } = new SubscriptionToken();

            public Delegate GetAction()
            {
                if (strongAction != null)
                {
                    return strongAction;
                }

                var alive = target.Target;
                return alive == null ? null : Delegate.CreateDelegate(delegateType, alive, method);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action)
        {
            return Subscribe(action, false);
        }

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive)
        {
            return InternalSubscribe(action, keepSubscriberReferenceAlive);
        }

        public virtual void Publish()
        {
            foreach (Action action in GetLiveActions())
            {
                action();
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return InternalSubscribe(action, keepSubscriberReferenceAlive);
        }

        public virtual void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in GetLiveActions())
            {
                action(payload);
            }
        }
    }
}
