/*
 * Contract for sending a package's contents as a stream under a given name.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace TaskManager.LogsCollector.Transport;

public interface ILogsPackagesClient
{
    Task SendAsync(string name, Stream packageStream, CancellationToken cancellationToken);
}
