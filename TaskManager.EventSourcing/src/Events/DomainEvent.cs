/*
 * Base event that stamps OccuredAt from ApplicationTime.UtcNow when constructed;
 * CloneCommonProperties copies the id, time and correlation id from another event, replacing that
 * stamp.
 */
using System;
using TaskManager.Common;

namespace TaskManager.EventSourcing.Events
{
    public abstract class DomainEvent : IDomainEvent
    {
        protected DomainEvent()
        {
            OccuredAt = ApplicationTime.UtcNow;
        }

        protected void CloneCommonProperties(IDomainEvent sourceEvent)
        {
            EventId = sourceEvent.EventId;
            OccuredAt = sourceEvent.OccuredAt;
            CorrelationId = sourceEvent.CorrelationId;
        }

        public DateTime OccuredAt { get; protected set; }

        /// <summary>
        /// Stays 0 until a derived type sets it.
        /// </summary>
        public long EventId { get; protected set; }

        public CorrelationId CorrelationId { get; protected set; }
    }
}
