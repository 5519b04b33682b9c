/*
 * Asynchronously reports whether the remote events server is online; the result is a nullable
 * bool, so callers must handle null as well as true and false.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Remoting;

public interface IMonitorRemoteEventsServer
{
    Task<bool?> IsOnline();
}
