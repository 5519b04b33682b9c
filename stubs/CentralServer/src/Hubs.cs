// Stand-in for the central server's SignalR hubs: notifications/eventsStreams tells a user's
// connections "EventsAccepted" after their streams change; server/heartbeat sends "Pulse" on
// connect and every few seconds, which the local API reads as the server being online.
using Microsoft.AspNetCore.SignalR;

namespace CentralServer;

public class EventsStreamsHub(UsersCatalog users) : Hub
{
    public override async Task OnConnectedAsync()
    {
        if (users.Caller(Context.GetHttpContext()) is not { } user)
        {
            Context.Abort();
            return;
        }
        await Groups.AddToGroupAsync(Context.ConnectionId, user.UserId);
    }
}

public class HeartbeatHub : Hub
{
    public override Task OnConnectedAsync() => Clients.Caller.SendAsync("Pulse");
}

public class HeartbeatPulse(IHubContext<HeartbeatHub> hub) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));
        while (await timer.WaitForNextTickAsync(stoppingToken))
            await hub.Clients.All.SendAsync("Pulse", stoppingToken);
    }
}
