/*
 * Tracks SignalR connection state by connection id, each call returning an awaitable Task. A
 * connection can be marked connected with its HttpTransportType, disconnected, or broken.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;

namespace TaskManager.Infrastructure.Net.SignalR;

public interface ITrackSignalRConnections
{
    Task MarkConnectedAsync(string id, HttpTransportType transportType);

    Task MarkDisconnectedAsync(string id);

    Task MarkBrokenAsync(string contextConnectionId);
}
