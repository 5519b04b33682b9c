// Stand-in for the central server's report routes: client statistics, disabled synchronization
// incidents, and the remote requests (logs packages, database resets) each client polls for, queued
// with POST {prefix}/requests (the server's operators' part) and kept with what the client reports.
namespace CentralServer;

public static class ReportsRoutes
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/stats/client/version", (HttpContext context, UsersCatalog users, Records records) => Store(context, users, records, "client-version"));
        app.MapPost("/stats/widgets/issues-list/installations", (HttpContext context, UsersCatalog users, Records records) => Store(context, users, records, "issues-list-widget-installation"));
        app.MapPost("/monitoring/clients-synchronization/incidents", (HttpContext context, UsersCatalog users, Records records) => Store(context, users, records, "synchronization-incident"));

        MapRemoteRequests(app, "/users/{userId}/logs", (userId, _) => "logs");
        MapRemoteRequests(app, "/users/{userId}/db/{instanceId}/reset", (_, instanceId) => "db/" + instanceId);
    }

    private static async Task<IResult> Store(HttpContext context, UsersCatalog users, Records records, string kind)
    {
        if (users.Caller(context) is not { } user)
            return Results.Unauthorized();
        using var body = await context.Request.ReadJson();
        records.Add(user.UserId, kind, body?.RootElement.GetRawText() ?? "");
        return Results.Ok();
    }

    /// <summary>
    /// requests queues a new request and answers its id; pending-requests answers the oldest
    /// request not yet acknowledged (404 when there is none); acknowledged-requests and
    /// completed-requests move a request on.
    /// </summary>
    private static void MapRemoteRequests(WebApplication app, string prefix, Func<string, string?, string> kindOf)
    {
        app.MapPost(prefix + "/requests", (string userId, string? instanceId, Records records) =>
            Results.Json(new { records.Queue(userId, kindOf(userId, instanceId)).RequestId }));

        app.MapGet(prefix + "/pending-requests", (string userId, string? instanceId, Records records) =>
        {
            var requests = records.RemoteRequests(userId, kindOf(userId, instanceId));
            lock (requests)
                return requests.FirstOrDefault(r => !r.Acknowledged) is { } pending
                    ? Results.Json(new { pending.RequestId })
                    : Results.NotFound();
        });

        app.MapPost(prefix + "/acknowledged-requests", async (string userId, string? instanceId, HttpRequest request, Records records) =>
        {
            using var body = await request.ReadJson();
            var requests = records.RemoteRequests(userId, kindOf(userId, instanceId));
            lock (requests)
            {
                if (requests.FirstOrDefault(r => r.RequestId.ToString() == body?.RootElement.Text("RequestId")) is not { } acknowledged)
                    return Results.NotFound();
                acknowledged.Acknowledged = true;
                acknowledged.PackageName = body!.RootElement.Text("PackageName");
                return Results.Ok();
            }
        });

        // Logs requests are completed by package name, database resets by request id.
        app.MapPost(prefix + "/completed-requests", async (string userId, string? instanceId, HttpRequest request, Records records) =>
        {
            using var body = await request.ReadJson();
            var requestId = body?.RootElement.Text("RequestId");
            var packageName = body?.RootElement.Text("PackageName");
            var requests = records.RemoteRequests(userId, kindOf(userId, instanceId));
            lock (requests)
            {
                if (requests.FirstOrDefault(r => r.Acknowledged && !r.Completed
                        && (r.RequestId.ToString() == requestId || (packageName != null && r.PackageName == packageName))) is not { } completed)
                    return Results.NotFound();
                completed.Completed = true;
                return Results.Ok();
            }
        });
    }
}
