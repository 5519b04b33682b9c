/*
 * Base SignalR hub that records each connection's lifecycle in two collaborators: a tracker that
 * stores the connection's state and transport, and a registry that links a user and device to
 * connection ids. On connect it reads the transport, then the user and device from the underlying
 * HTTP request, marks the connection connected, registers it, and only then calls the base hub. On
 * disconnect it marks the connection broken or disconnected, reads the same user and device again
 * and unregisters the connection before calling the base.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Features;
using Microsoft.AspNetCore.SignalR;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Identity;
using TaskManager.Infrastructure.Mvc;

namespace TaskManager.Infrastructure.Net.SignalR;

public abstract class ConnectionsTrackingHub<T> : Hub<T> where T : class
{
    private readonly ITrackSignalRConnections _signalRConnectionsTracker;
    private readonly IUserSignalrConnections _connections;

    protected ConnectionsTrackingHub(ITrackSignalRConnections signalRConnectionsTracker, IUserSignalrConnections connections)
    {
        _signalRConnectionsTracker = signalRConnectionsTracker;
        _connections = connections;
    }

    public override async Task OnConnectedAsync()
    {
        // Falls back to HttpTransportType.None when the connection exposes no transport feature.
        var connectionTransport =
            Context.Features.Get<IHttpTransportFeature>()?.TransportType ?? HttpTransportType.None;

        var httpContext =
            Context.Features.Get<IHttpContextFeature>()!.HttpContext;

        var userId = httpContext!.Request.GetUserId();
        var deviceId = httpContext.Request.GetDeviceId();

        await _signalRConnectionsTracker.MarkConnectedAsync(Context.ConnectionId, connectionTransport);
        await _connections.RegisterUserConnection((Id<User>)userId, deviceId, Context.ConnectionId);

        await base.OnConnectedAsync();
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        // A non-null exception means the connection ended abnormally, so it is recorded as broken
        // rather than as a normal disconnect.
        if (exception != null)
        {
            await _signalRConnectionsTracker.MarkBrokenAsync(Context.ConnectionId);
        }
        else
        {
            await _signalRConnectionsTracker.MarkDisconnectedAsync(Context.ConnectionId);
        }

        var httpContext =
            Context.Features.Get<IHttpContextFeature>()!;

        string userId = httpContext.HttpContext!.Request.GetUserId();
        DeviceId deviceId = httpContext.HttpContext!.Request.GetDeviceId();

        await _connections.UnregisterConnection((Id<User>)userId, deviceId, Context.ConnectionId);

        await base.OnDisconnectedAsync(exception);
    }
}
