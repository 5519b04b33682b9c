/*
 * Assigns ids to an entity's pending events that have none yet. Each id is derived from the
 * entity's mutated version and the event's position among those unassigned events. The class also
 * exposes the id range belonging to one version. EventId setters are compiled once per event type
 * into cached delegates, and types without the property get a no-op.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Events
{
    public class EventsIdsApplicator : IApplyEventId, IDefineDomainEventIdsRangeForVersion
    {
        private readonly ConcurrentDictionary<Type, Action<IEvent, long>> _settersByType = new ConcurrentDictionary<Type, Action<IEvent, long>>();

        public void Apply(IEventSourcedEntity entity)
        {
            int counter = 0;
            foreach (var @event in entity.MutatingEvents)
            {
                if (@event.EventId == 0)
                {
                    // The counter advances only for events still at 0, so events that already have
                    // an id do not use up a slot.
                    long eventId = this.MakeEventId(entity.MutatedVersion, counter++);
                    Apply(@event, eventId);
                }
            }
        }

        private void Apply(IEvent domainEvent, long eventId)
        {
            var domainEventType = domainEvent.GetType();

            Action<IEvent, long> setter;
            if (!_settersByType.TryGetValue(domainEventType, out setter))
            {
                var setMethod = domainEventType.GetProperty("EventId")?.GetSetMethod(true);
                if (setMethod != null)
                {
                    var instance = Expression.Parameter(typeof (IEvent), "instance");
                    var argument = Expression.Parameter(typeof (long), "argument");
                    // Builds (instance, argument) =>
                    // ((ConcreteType)instance).set_EventId(argument). This avoids reflection
                    // Invoke on every later call.
                    setter = Expression.Lambda<Action<IEvent, long>>(Expression.Call(Expression.Convert(instance, domainEventType), setMethod, argument), instance, argument).Compile();
                }
                else
                {
                    setter = (@event, id) => { };
                }

                _settersByType.TryAdd(domainEventType, setter);
            }

            setter(domainEvent, eventId);
        }

        private long MakeEventId(int version, int counter)
        {
            // 2L << 31 equals 2^32, so each version owns a block of 4294967296 ids. For example,
            // version 3 with counter 1 gives 3 × 4294967296 + 1 = 12884901889.
            return ((long)version * (2L << 31)) + counter;
        }

        public long MinimalEventId(int versionId)
        {
            return this.MakeEventId(versionId, 0);
        }

        public long MaximalEventId(int versionId)
        {
            // Counter int.MaxValue gives version × 2^32 + 2147483647, the highest id the counter
            // can reach for that version.
            return this.MakeEventId(versionId, int.MaxValue);
        }
    }
}
