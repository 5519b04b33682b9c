/*
 * Fallback for an unavailable event stream server that returns a new, empty map from entities to
 * events, so no events are recovered.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Remoting
{
    public class DefaultRemoteEventStreamServerUnavailableHandler : IHandleRemoteEventStreamServerUnavailable
    {
        public IDictionary<IIdentityEntity, IEnumerable<IEvent>> Handle() => new Dictionary<IIdentityEntity, IEnumerable<IEvent>>();
    }
}
