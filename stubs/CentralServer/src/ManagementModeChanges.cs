// Stand-in for the central server's part in an issues management mode change: the local API only
// requests the change (IssuesManagementModeChangeRequestedV1); the server finishes it by appending
// IssuesManagementModeChangedV1 with the requested mode to the same stream.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CentralServer;

public static class ManagementModeChanges
{
    private const string Requested = "IssuesManagementModes.IssuesManagementModeChangeRequested.v1";
    private const string Changed = "IssuesManagementModes.IssuesManagementModeChanged.v1";

    /// <summary>
    /// For each pushed stream whose events hold a change request, appends the change with the
    /// requested mode.
    /// </summary>
    public static void Finish(string userId, IEnumerable<PushedStream> batch, EventStreamsStore store)
    {
        foreach (var pushed in batch)
        {
            foreach (var requested in pushed.Events.Where(e => e.Type == Requested))
            {
                using var data = JsonDocument.Parse(requested.Data);
                var request = data.RootElement;
                var version = store.Range(userId, pushed.Id, 0, 0)!.Value.Stream.Version + 1;
                var commandId = (request.Text("CorrelationId") ?? "0").Split(':')[0];
                var change = new JsonObject
                {
                    ["Id"] = request.Text("Id"),
                    ["UserId"] = request.Text("UserId"),
                    ["NewManagementMode"] = request.Number("RequestedManagementMode"),
                    ["OccuredAt"] = DateTime.UtcNow,
                    ["EventId"] = (long)version << 32,
                    ["CorrelationId"] = $"{commandId}:0@central.server.service.{userId}",
                };
                store.Push(userId, [new PushedStream(pushed.Name, pushed.Id, pushed.TypeDiscriminator,
                    version - 1, version, [new PushedEvent(Changed, change.ToJsonString())])]);
            }
        }
    }
}
