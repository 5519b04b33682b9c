// Stand-in for the central server's event streams: push (PUT streams), heads (POST streams/heads)
// and events fetch (POST events-list), in the wire shapes of RemoteBatchEventStream,
// RemoteEventStreamsHeads and RemoteEventsListService. Accepted pushes, with the management mode
// changes the server finishes (ManagementModeChanges), are announced on the
// notifications/eventsStreams hub.
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace CentralServer;

public static class EventStreamsRoutes
{
    public static void Map(WebApplication app)
    {
        app.MapPut("/streams", async (HttpContext context, UsersCatalog users, EventStreamsStore store, IHubContext<EventsStreamsHub> hub) =>
        {
            if (users.Caller(context) is not { } user)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            var batch = new List<PushedStream>();
            foreach (var entry in body.Items())
            {
                var value = entry.Property("Value")!.Value;
                var events = value.Property("Events")?.EnumerateArray()
                    .Select(e => new PushedEvent(e.Text("Type")!, e.Property("Data")!.Value.GetRawText()))
                    .ToList() ?? [];
                batch.Add(new PushedStream(entry.Text("StreamName")!, value.Text("StreamId")!, value.Text("TypeDiscriminator") ?? "",
                    value.Number("UnmutatedVersion"), value.Number("MutatedVersion"), events));
            }

            var conflicts = store.Push(user.UserId, batch);
            if (conflicts.Count > 0)
                return Results.Json(conflicts, statusCode: StatusCodes.Status409Conflict);
            ManagementModeChanges.Finish(user.UserId, batch, store);
            await hub.Clients.Group(user.UserId).SendAsync("EventsAccepted");
            return Results.Ok();
        });

        app.MapPost("/streams/heads", async (HttpContext context, UsersCatalog users, EventStreamsStore store) =>
        {
            if (users.Caller(context) is not { } user)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            var request = body?.RootElement;
            var stamps = request?.Property("StreamsPartitionsStamps")?.EnumerateObject()
                .ToDictionary(p => p.Name, p => p.Value.EnumerateArray().Select(s => s.GetString() ?? "").ToArray())
                ?? new Dictionary<string, string[]>();
            return Results.Json(store.Heads(user.UserId, request?.Number("PartitionSize") ?? 0, stamps));
        });

        // The client reads each entry by position: stream id, stream name, type discriminator,
        // then the events, each as { type, data }.
        app.MapPost("/events-list", async (HttpContext context, UsersCatalog users, EventStreamsStore store) =>
        {
            if (users.Caller(context) is not { } user)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            using var body = await context.Request.ReadJson();
            context.Response.ContentType = "application/json";
            await using var writer = new Utf8JsonWriter(context.Response.Body);
            writer.WriteStartArray();
            // A first sync sends no ranges at all and gets every stream of the user whole.
            var ranges = body == null
                ? store.StreamIds(user.UserId).Select(id => (Id: id, From: 1, To: int.MaxValue))
                : body.Items().Select(range => (Id: range.Text("streamId")!, From: range.Number("fromVersion"), To: range.Number("toVersion")));
            foreach (var range in ranges)
            {
                if (store.Range(user.UserId, range.Id, range.From, range.To) is not { } found)
                    continue;
                var (stream, events) = found;
                writer.WriteStartObject();
                writer.WriteString("streamId", stream.Id);
                writer.WriteString("streamName", stream.Name);
                writer.WriteString("typeDiscriminator", stream.TypeDiscriminator);
                writer.WriteStartArray("events");
                foreach (var e in events)
                {
                    writer.WriteStartObject();
                    writer.WriteString("type", e.Type);
                    writer.WritePropertyName("data");
                    writer.WriteRawValue(e.Data);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            await writer.FlushAsync();
        });
    }
}
