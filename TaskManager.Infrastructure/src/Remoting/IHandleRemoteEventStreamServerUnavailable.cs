/*
 * Produces an events map, shaped like IFetchRemoteEventsList's result and keyed by
 * IIdentityEntity, for use when the remote event stream server is unavailable.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Remoting;

public interface IHandleRemoteEventStreamServerUnavailable
{
    IDictionary<IIdentityEntity, IEnumerable<IEvent>> Handle();
}
