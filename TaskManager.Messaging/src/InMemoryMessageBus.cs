/*
 * In-process publish/subscribe keyed by message type. Each subscriber is kept as an
 * ActionReference that holds the handler's target object only weakly, so subscribing does not keep
 * that object alive. Entries whose target was collected are pruned on the next publish of that
 * type. Publish copies the live handlers under _lock, then starts each one on its own long-running
 * task inside an activity scope and returns without waiting. Every access to _subscribers goes
 * through _lock.
 */
namespace TaskManager.Messaging;

using System.Collections.Concurrent;
using System.Reflection;
using Abstractions.Bus;
using Abstractions.Messages;
using Extensions.Diagnostics.Tracing;

internal sealed class InMemoryMessageBus : IMessageBus, IPublishMessage
{
    /// <summary>
    /// Keys are the generic argument used at call time, not runtime types. A handler subscribed for
    /// a base type is not called when Publish is invoked with a derived type argument.
    /// </summary>
    private readonly Dictionary<Type, List<ActionReference>> _subscribers = new();

    private readonly object _lock = new();

    public void Subscribe<TMessage>(Action<TMessage> handler)
    {
        lock (_lock)
        {
            // Subscribing the same handler twice adds two entries, so it runs twice per publish.
            if (_subscribers.ContainsKey(typeof(TMessage)))
            {
                _subscribers[typeof(TMessage)].Add(new ActionReference(handler));
            }
            else
            {
                var list = new List<ActionReference> { new(handler) };
                _subscribers[typeof(TMessage)] = list;
            }
        }
    }

    public void Unsubscribe<TMessage>(Action<TMessage> handler)
    {
        lock (_lock)
        {
            if (_subscribers.ContainsKey(typeof(TMessage)))
            {
                var actions = _subscribers[typeof(TMessage)];

                ActionReference? target = null;
                foreach (var action in actions)
                {
                    var actionDelegate = (Action<TMessage>)action.Target;

                    // Matches on target reference and method, so a different delegate instance
                    // wrapping the same method and object still unsubscribes. Only the first
                    // matching entry is removed.
                    if (actionDelegate.Target == handler.Target && actionDelegate.Method.Equals(handler.Method))
                    {
                        target = action;
                        break;
                    }
                }

                if (target != null)
                    actions.Remove(target);

                // Empty lists are dropped so that a key exists only while it has subscribers.
                if (actions.Count == 0)
                    _ = _subscribers.Remove(typeof(TMessage));
            }
        }
    }

    public void Publish<TMessage>(TMessage message)
        where TMessage : IMessage
    {
        var subscribers = RefreshAndGetSubscribers<TMessage>();

        foreach (var subscriber in subscribers)
        {
            // Fire-and-forget: an exception thrown by a handler stays on its task and never
            // reaches the publisher. With LongRunning, each handler usually gets a dedicated
            // thread.
            _ = Task.Factory.StartNew(() =>
            {
                using var _ = ActivityScope.Start("publish-message");
                
                subscriber(message);
            }, TaskCreationOptions.LongRunning);
        }
    }

    /// <summary>
    /// Builds the delegates under the lock so handlers run outside it, and a concurrent Subscribe
    /// or Unsubscribe cannot change the list while it is iterated.
    /// </summary>
    private List<Action<TMessage>> RefreshAndGetSubscribers<TMessage>()
    {
        var result = new List<Action<TMessage>>();

        var toRemove = new List<ActionReference>();

        lock (_lock)
        {
            if (_subscribers.ContainsKey(typeof(TMessage)))
            {
                var actions = _subscribers[typeof(TMessage)];

                foreach (var action in actions)
                {
                    if (action.IsAlive)
                    {
                        result.Add((Action<TMessage>)action.Target);
                    }
                    else
                    {
                        toRemove.Add(action);
                    }
                }

                foreach (var weakReference in toRemove)
                    actions.Remove(weakReference);

                if (actions.Count == 0)
                    _ = _subscribers.Remove(typeof(TMessage));
            }
        }

        return result;
    }

    private sealed class ActionReference
    {
        private WeakReference WeakReference { get; }

        private MethodInfo Method { get; }

        private Type DelegateType { get; }

        /// <summary>
        /// Every read builds a new delegate from the stored method; a static method needs no
        /// target.
        /// </summary>
        public Delegate Target => Method.IsStatic
            ? Delegate.CreateDelegate(DelegateType, Method)
            : Delegate.CreateDelegate(DelegateType, WeakReference.Target, Method);

        /// <summary>
        /// Static handlers never count as dead, so they are pruned only by Unsubscribe.
        /// </summary>
        public bool IsAlive => Method.IsStatic || WeakReference.IsAlive;

        public ActionReference(Delegate action)
        {
            Method = action.Method;
            DelegateType = action.GetType();
            // For a static method action.Target is null. For a lambda, the target is its closure
            // object; if nothing else references that closure it can be collected, and the handler
            // is then dropped.
            WeakReference = new WeakReference(action.Target);
        }
    }
}
