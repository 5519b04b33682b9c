using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Extensions.DynamicExtensions;

namespace TaskManager.EventSourcing
{
    /// <summary>
    /// State changes only through events: Apply records and handles new events,
    /// RestoreStateFromEvents replays stored ones.
    /// </summary>
    public abstract class EventSourcedEntity<T> : IEventSourcedEntity<T>
    {
        private readonly List<IEvent> _mutatingEvents;
        public abstract Id<T> Id { get; protected set; }

        protected EventSourcedEntity()
        {
            _mutatingEvents = new List<IEvent>();
        }

        protected EventSourcedEntity(int streamVersion)
            : this()
        {
            // The version loaded from the stream; new events will be written at MutatedVersion,
            // one above it.
            UnmutatedVersion = streamVersion;
        }

        protected EventSourcedEntity(
            IEnumerable<IEvent> eventStream,
            int streamVersion)
            : this(streamVersion)
        {
            // Rebuilding needs at least one event; an empty stream throws ArgumentRequired before
            // any handler runs.
            Assert.True<ArgumentRequired>(
                eventStream.Any(),
                nameof(eventStream));

            RestoreStateFromEvents(eventStream);
        }

        protected void RestoreStateFromEvents(
            IEnumerable<IEvent> eventStream)
        {
            // We must update state only by using dynamics
            // because restoration too complex for static typing approach.
            // It used to apply event to entity according to its type.
            dynamic entity = this.AsDynamic();

            foreach (var e in eventStream)
            {
                // Any exception from a When handler, not only a missing overload, is turned into
                // UnknownEvent and the original is dropped.
                try
                {
                    entity.When(e);
                }
                catch
                {
                    // the entity might not have handler for an event type, so we just catch it.
                    throw new UnknownEvent(this, e);
                }
            }
        }


        /// <summary>
        /// Always one more than the loaded version, e.g. 4 gives 5, whether or not events were
        /// applied.
        /// </summary>
        public int MutatedVersion => UnmutatedVersion + 1;
        public int UnmutatedVersion { get; private set; }
        public virtual IEnumerable<IEvent> MutatingEvents => _mutatingEvents;

        public bool HasAnyMutatingEvents =>
            _mutatingEvents.Any();

        protected void Apply(IEvent @event)
        {
            // The event is recorded before its handler runs, so it stays in MutatingEvents even if
            // When throws.
            _mutatingEvents.Add(@event);

            // We must update state only by using dynamics
            // because restoration too complex for static typing approach.
            // It used to apply event to entity according to its type.
            ((dynamic)this.AsDynamic()).When(@event);
        }
    }
}
