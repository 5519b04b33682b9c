/*
 * Stamps a correlation id built from the triggering command onto every pending mutating event of
 * an entity. Each event class's setter is found by reflection on a property named CorrelationId,
 * including non-public setters, and cached per type. The reflection lookup therefore runs once per
 * class.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Events
{
    public class EventsCorrelationIdApplicator : IApplyCorrelationId
    {
        private readonly ConcurrentDictionary<Type, MethodInfo> _settersByType = new ConcurrentDictionary<Type, MethodInfo>();

        public void Apply(IEventSourcedEntity entity, ICommand command)
        {
            var correlationId = BuildCorrelationId(command);

            foreach (var @event in entity.MutatingEvents)
            {
                this.Apply(@event, correlationId);
            }
        }

        protected virtual CorrelationId BuildCorrelationId(ICommand command)
        {
            // The user part is always the unknown id here. A null command gives a null command id,
            // source "?" and attempt 0, and the originating kind is fixed to "unknown.source".
            var userId           = (string)Id<User>.Unknown;
            var commandId        = command?.CommandId.ToString();
            var sourceId         = command?.SourceId;
            if (sourceId        == null) sourceId = "?";
            var attemptId        = command?.AttemptId ?? 0;
            var eventOriginatingTaskKind = "unknown.source";

            return new CorrelationId(userId, commandId, sourceId, attemptId, eventOriginatingTaskKind);
        }

        private void Apply(IEvent domainEvent, CorrelationId correlationId)
        {
            var domainEventType = domainEvent.GetType();

            MethodInfo setter;
            if (!_settersByType.TryGetValue(domainEventType, out setter))
            {
                setter = domainEventType.GetProperty("CorrelationId")?.GetSetMethod(true);

                // A null setter is cached too, so event types without a settable CorrelationId are
                // skipped later without repeating the lookup.
                _settersByType.TryAdd(domainEventType, setter);
            }

            if (setter != null)
            {
                setter.Invoke(domainEvent, new object[] { correlationId });
            }
        }
    }
}
