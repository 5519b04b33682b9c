/*
 * Asynchronously pushes a batch of command event streams to the remote side, with a correlation
 * token and cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Remoting;

public interface IRemoteBatchEventStream
{
    Task Push(IEnumerable<CommandEventsStream> data, IStateChangeCorrelationToken stateChangeCorrelationToken, CancellationToken cancellationToken);
}
