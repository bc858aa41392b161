// Stand-in for Prism 4's events (Microsoft.Practices.Prism.Events: IEventAggregator, EventAggregator,
// EventBase, CompositePresentationEvent<T>): one event object per event type; Publish calls the
// subscribers on the publishing thread. As in Prism, a subscription holds its subscriber weakly, so it
// ends when the subscriber is collected.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                    _events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<KeyValuePair<WeakReference, MethodInfo>> _subscribers = new List<KeyValuePair<WeakReference, MethodInfo>>();

        /// <summary>
        /// Returns nothing here; Prism's Subscribe returns a SubscriptionToken and has overloads
        /// for thread, filter and strong reference.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
                _subscribers.Add(new KeyValuePair<WeakReference, MethodInfo>(action.Target == null ? null : new WeakReference(action.Target), action.Method));
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_subscribers)
                _subscribers.RemoveAll(s => s.Value == action.Method && (s.Key == null ? action.Target == null : s.Key.Target == action.Target));
        }

        public void Publish(TPayload payload)
        {
            var actions = new List<Action<TPayload>>();
            lock (_subscribers)
            {
                foreach (var subscriber in _subscribers)
                {
                    object target = subscriber.Key?.Target;
                    if (subscriber.Key == null || target != null)
                        actions.Add((Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, subscriber.Value));
                }
                _subscribers.RemoveAll(s => s.Key != null && !s.Key.IsAlive);
            }
            foreach (var action in actions)
                action(payload);
        }
    }
}
