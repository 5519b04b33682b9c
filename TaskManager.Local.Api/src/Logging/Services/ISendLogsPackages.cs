/*
 * Contract for sending pending logs packages, taking a cancellation token.
 */
using System.Threading;

namespace TaskManager.Local.Api.Logging.Services;

interface ISendLogsPackages
{
    void SendPendingPackages(CancellationToken cancellationToken);
}
