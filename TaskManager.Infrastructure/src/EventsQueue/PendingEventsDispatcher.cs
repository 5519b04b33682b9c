/*
 * Drains the pending-events queue by repeatedly peeking the oldest item and opening a child
 * Autofac lifetime scope for it. A handler factory is resolved from that scope, and each handler's
 * Handle method is invoked for the event's concrete type and then for the domain-event interfaces
 * it implements. The item is dequeued only after all handlers return, so a failure leaves it at
 * the head for the next call. Subclasses can register per-item services and replace the handler
 * factory through the two virtual hooks. Handle-method lookups are cached in a static map shared
 * by all instances.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Queue;
using TaskManager.Extensions.Diagnostics.Tracing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace TaskManager.Infrastructure.EventsQueue
{
    public abstract class PendingEventsDispatcher : IDispatchPendingEvents
    {
        /// <summary>
        /// Keyed first by handler class, then by event type. Only successful lookups are stored.
        /// </summary>
        private static readonly 
            ConcurrentDictionary<Type, ConcurrentDictionary<Type, MethodInfo>> MethodsDescriptorsCache = 
                new ConcurrentDictionary<Type, ConcurrentDictionary<Type, MethodInfo>>();

        private readonly IDequeueEvent _eventsQueue;
        private readonly ILogger<PendingEventsDispatcher> _logger;
        private readonly ILifetimeScope _rootScope;

        protected PendingEventsDispatcher(IDequeueEvent eventsQueue, ILogger<PendingEventsDispatcher> logger, 
            ILifetimeScope rootScope)
        {
            _eventsQueue = eventsQueue;
            _logger = logger;
            _rootScope = rootScope;
        }

        public void Dispatch(CancellationToken cancellationToken)
        {
            EventsQueueItem? queueItem = null;

            _logger.LogTrace("Peeking events");
            // Blocks on the async peek. The loop ends when the queue returns no item, on the first
            // failure, or when cancellation is seen after an item finishes.
            while ((queueItem = _eventsQueue.PeekAsync().Result) != null)
            {
                using (ActivityScope.Start("dispatch-event"))
                {
                    _logger.LogTrace("Peeked queue item {queueId} - event {eventId} of type {name}", 
                                     queueItem.Id, queueItem.Event.EventId, queueItem.Event.GetType().Name);
                    try
                    {
                        // Disposing the scope at the end of each item releases the services
                        // resolved for that item's handlers.
                        using (var eventScope = CreateLifetimeScope(queueItem))
                        {
                            _logger.LogTrace("Processing event");
                            var handlerFactory = GetHandlerFactory(queueItem, eventScope);

                            var eventType = queueItem.Event.GetType();
                            var eventHandlers = handlerFactory.CreateHandlers(eventType);
                            // Holds the handler types that ran for the concrete event type, so
                            // they are not invoked again for its interfaces. Handlers invoked in
                            // the interface loop are not added here.
                            var alreadyDispatched = new HashSet<string>();

                            foreach (var handler in eventHandlers)
                            {
                                var method = GetMethodDescriptor(handler, eventType);
                                if (method != null)
                                {
                                    method.Invoke(handler, new object[] { queueItem.Event });
                                    alreadyDispatched.Add(handler.HandlerType);
                                }
                            }

                            // Collects the interfaces that extend IDomainEvent, excluding
                            // IDomainEvent itself. Handlers written against such a shared
                            // interface therefore also receive the event.
                            var alsoHandlersInterfaces = eventType.GetInterfaces()
                                                                  .Where(i => typeof(IDomainEvent).IsAssignableFrom(i) && 
                                                                              i != typeof(IDomainEvent)).ToArray();

                            foreach (var alsoHandlerInterface in alsoHandlersInterfaces)
                            {
                                var alsoEventHandlers = handlerFactory.CreateHandlers(alsoHandlerInterface);
                                foreach (var handler in alsoEventHandlers)
                                {
                                    if (!alreadyDispatched.Contains(handler.HandlerType))
                                    {
                                        var method = GetMethodDescriptor(handler, alsoHandlerInterface);
                                        if (method != null)
                                        {
                                            method.Invoke(handler, new object[] { queueItem.Event });
                                        }
                                    }
                                }
                            }

                            _logger.LogTrace("Dequeue event");
                            // Dequeue runs only after every handler has returned. If any handler
                            // throws, the item stays queued and is dispatched again to all its
                            // handlers on the next call, including those that had already
                            // succeeded.
                            _eventsQueue.DequeueAsync(queueItem).Wait();

                            _logger.LogTrace("Event queue item {queueId} processed", queueItem.Id);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are logged and end the drain; the item stays queued for the
                        // next Dispatch call.
                        _logger.LogError(e, e.Message);
                        return;
                    }
                }

                // Cancellation is checked only between items, so an item in progress always
                // completes or fails first.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
            }
        }

        private ILifetimeScope CreateLifetimeScope(EventsQueueItem queueItem)
        {
            // The tag "events-queue-item" names the scope. The builder callback lets subclasses
            // register item-specific services before resolution.
            return _rootScope.BeginLifetimeScope("events-queue-item", 
                                                 cb => SetupQueueItemLifetimeScope(queueItem, cb));
        }

        protected virtual void SetupQueueItemLifetimeScope(EventsQueueItem queueItem, 
                                                           ContainerBuilder scopeBuilder)
        {

        }

        protected virtual ICreateDomainEventHandler GetHandlerFactory(EventsQueueItem queueItem, 
                                                                      ILifetimeScope eventScope)
        {
            return eventScope.Resolve<ICreateDomainEventHandler>();
        }

        /// <summary>
        /// Picks the first public method named Handle that has a parameter assignable from the
        /// event type. For example, a Handle(IDomainEvent) overload matches every event. Misses are
        /// not cached, so a handler without a matching method is searched again on each call.
        /// </summary>
        private static MethodInfo GetMethodDescriptor(IHandleDomainEvent handler, Type eventType)
        {
            var type = handler.GetType();

            ConcurrentDictionary<Type, MethodInfo> methodDescriptors;
            if (!MethodsDescriptorsCache.TryGetValue(type, out methodDescriptors))
            {
                methodDescriptors = new ConcurrentDictionary<Type, MethodInfo>();
                MethodsDescriptorsCache.TryAdd(type, methodDescriptors);
            }

            MethodInfo eventHandlingMethod;
            if (!methodDescriptors.TryGetValue(eventType, out eventHandlingMethod))
            {
                eventHandlingMethod = type.GetMethods().FirstOrDefault(x => x.Name == "Handle" && x.GetParameters().Any(param => param.ParameterType.IsAssignableFrom(eventType)));
                if (eventHandlingMethod != null)
                {
                    methodDescriptors.TryAdd(eventType, eventHandlingMethod);
                }
            }

            return eventHandlingMethod;
        }
    }
}
