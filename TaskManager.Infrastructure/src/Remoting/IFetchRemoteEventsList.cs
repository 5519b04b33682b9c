/*
 * Asynchronously fetches events for the requested per-stream version ranges, tagged with a
 * correlation token and cancellable. The result maps each IIdentityEntity to its sequence of
 * IEvent.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Remoting;

public interface IFetchRemoteEventsList
{
    Task<IDictionary<IIdentityEntity, IEnumerable<IEvent>>> GetEventsRanges(IEnumerable<RequestedStreamEventsVersionRange> streamsEventsVersionRange, IStateChangeCorrelationToken stateChangeCorrelationToken, CancellationToken cancellationToken);
}
