/*
 * Base for observers that route each event to a public one-parameter When method on the derived
 * class. On first use, reflection finds those methods and compiles each into a delegate keyed by
 * its parameter type; the map is static, so all instances of the same closed generic type share
 * it. Rollback instead uses dynamic binding to pick a Revert overload by the event's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace TaskManager.EventSourcing.Events
{
    public abstract class DomainEventsObserver<TObserver> : IObserveDomainEvent
        where TObserver : IObserveDomainEvent
    {
        private static readonly object SyncRoot = new object();
        private readonly object _observer;

        /// <summary>
        /// Built once under SyncRoot and assigned only when complete, so readers outside the lock
        /// see either null or the full map.
        /// </summary>
        private static Dictionary<Type, Action<DomainEventsObserver<TObserver>, IEvent>> EventsObservers;

        public virtual void ApplyBatch()
        {
        }

        public virtual void AcceptChanges()
        {
            // Default implementation is noop
        }

        public DomainEventsObserver()
        {
            _observer = this;
        }

        public virtual void Apply(IEvent @event, EventOrigin origin)
        {
            this.When(@event, origin);
        }

        protected virtual void When(IEvent @event, EventOrigin origin)
        {
            #region Build event observers cache

            // Unlocked fast path; BuildObserversCache checks again inside the lock.
            if (EventsObservers == null)
            {
                BuildObserversCache();
            }

            #endregion

            var eventType = @event.GetType();

            // Lookup is by exact runtime type, so a When taking a base event type is not used for
            // derived events, and events with no matching When are ignored.
            if (EventsObservers.TryGetValue(eventType, out var eventObserver))
            {
                eventObserver(this, @event);
            }
        }

        public virtual void Rollback(IEvent @event)
        {
            dynamic observer = _observer;
            if (observer == null)
            {
                return;
            }

            // Binds at run time to the most specific Revert for the event's type; with none more
            // specific, the no-op Revert(IEvent) below is called.
            observer.Revert((dynamic)@event);
        }

        public void Revert(IEvent @event)
        {
            // WARN: This is **NOOP** implementation bacause we are not gonna use state from DomainEventsObserver
            // This NOOP have to be here until we are not breaking current design
        }

        private void BuildObserversCache()
        {
            // Compiles (instance, argument) =>
            // ((observerType)instance).When((parameterType)argument), so each event costs a
            // delegate call rather than a reflection invoke.
            Action<DomainEventsObserver<TObserver>, IEvent> MagicMethod(
                Type observerType,
                MethodInfo method)
            {
                var methodParameter = method.GetParameters().Single();
                var instanceParameter = Expression.Parameter(typeof(DomainEventsObserver<TObserver>), "instance");
                var argumentParameter = Expression.Parameter(typeof(IEvent), "argument");

                var body = Expression.Call(
                    Expression.Convert(instanceParameter, observerType),
                    method,
                    Expression.Convert(argumentParameter, methodParameter.ParameterType));

                var lambda = Expression.Lambda(
                    body,
                    instanceParameter,
                    argumentParameter);

                return (Action<DomainEventsObserver<TObserver>, IEvent>)lambda.Compile();
            }

            lock (SyncRoot)
            {
                if (EventsObservers != null)
                {
                    return;
                }

                var eventObserversMap = new Dictionary<Type, Action<DomainEventsObserver<TObserver>, IEvent>>();

                // The runtime type of whichever instance builds first decides the map; GetMethods
                // returns only public methods, so non-public When methods are skipped, as is the
                // two-parameter When.
                var observerType = GetType();
                var whenMethodsWithSingleArgument = observerType
                    .GetMethods()
                    .Where(x => x.Name == "When")
                    .Where(
                        x =>
                        {
                            var parameters = x.GetParameters();
                            return parameters.Length == 1;
                        });

                foreach (var whenMethod in whenMethodsWithSingleArgument)
                {
                    var arguments = whenMethod.GetParameters();
                    var argumentType = arguments[0].ParameterType;
                    var magicMethod = MagicMethod(observerType, whenMethod);

                    // Two public When methods taking the same parameter type make Add throw.
                    eventObserversMap.Add(argumentType, magicMethod);
                }

                EventsObservers = eventObserversMap;
            }
        }
    }
}
