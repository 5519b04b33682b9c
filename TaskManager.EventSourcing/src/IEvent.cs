/*
 * Every event carries a numeric event id and a correlation id.
 */
using TaskManager.Common;

namespace TaskManager.EventSourcing
{
    public interface IEvent
    {
        long EventId { get; }

        CorrelationId CorrelationId { get; }
    }
}
