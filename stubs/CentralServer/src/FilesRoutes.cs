// Stand-in for the central server's files storage routes (FilesStorageClient, the logs collector's
// FilesStorageLogsClient): uploads are stored, downloads return the stored bytes. An image
// attachment is its own thumbnail; nothing is resized.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;

namespace CentralServer;

public static class FilesRoutes
{
    private static readonly ConcurrentDictionary<string, (string Token, DateTime ValidTo)> RecordingTokens = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/upload/attachment/{attachmentId}", async (string attachmentId, string? issueId, string? issueOwnerId,
            HttpContext context, UsersCatalog users, FilesStore files) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            await files.Save(context.Request.Body, "attachments", issueOwnerId, issueId, attachmentId);
            return Results.Json(new { thumbnailAvailable = files.IsImage("attachments", issueOwnerId, issueId, attachmentId) });
        });

        app.MapGet("/download/attachment/{attachmentId}", (string attachmentId, string? issueId, string? issueOwnerId, HttpContext context, UsersCatalog users, FilesStore files) =>
            users.Caller(context) == null ? Results.Unauthorized() : files.Download("attachments", issueOwnerId, issueId, attachmentId));

        app.MapGet("/download/thumbnail/{attachmentId}", (string attachmentId, string? issueId, string? issueOwnerId, HttpContext context, UsersCatalog users, FilesStore files) =>
            users.Caller(context) == null ? Results.Unauthorized()
            : files.Exists("attachments", issueOwnerId, issueId, attachmentId) && files.IsImage("attachments", issueOwnerId, issueId, attachmentId)
                ? files.Download("attachments", issueOwnerId, issueId, attachmentId)
                : Results.NotFound());

        app.MapPost("/clone/attachments", async (string? issueId, string? issueOwnerId, HttpContext context, UsersCatalog users, FilesStore files) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            var target = body!.RootElement;
            if (target.Property("AttachmentsMap") is not { ValueKind: JsonValueKind.Object } map)
                return Results.BadRequest();
            foreach (var pair in map.EnumerateObject())
            {
                if (files.Exists("attachments", issueOwnerId, issueId, pair.Name))
                    files.Copy(["attachments", issueOwnerId, issueId, pair.Name],
                        ["attachments", target.Text("IssueOwnerId"), target.Text("IssueId"), pair.Value.GetString()]);
            }
            return Results.Ok();
        });

        // The token and its expiry (ticks) let the recording be fetched from issues/recordings/temp.
        app.MapPost("/upload/recording/{recordingId}", async (string recordingId, string? issueId, string? issueOwnerId,
            HttpContext context, UsersCatalog users, FilesStore files) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            await files.Save(context.Request.Body, "recordings", issueOwnerId, issueId, recordingId);
            var token = (Token: Guid.NewGuid().ToString("N"), ValidTo: DateTime.UtcNow.AddDays(1));
            RecordingTokens[$"{issueOwnerId}/{issueId}/{recordingId}"] = token;
            return Results.Json(new { timestamp = token.ValidTo.Ticks, token = token.Token });
        });

        app.MapGet("/issues/recordings/{recordingId}", (string recordingId, string? issueId, string? issueOwnerId, HttpContext context, UsersCatalog users, FilesStore files) =>
            users.Caller(context) == null ? Results.Unauthorized() : files.Download("recordings", issueOwnerId, issueId, recordingId));

        app.MapGet("/issues/recordings/temp/{recordingId}", (string recordingId, string? issueId, string? issueOwnerId, long tm, string? tk, FilesStore files) =>
            RecordingTokens.TryGetValue($"{issueOwnerId}/{issueId}/{recordingId}", out var token)
            && token.Token == tk && token.ValidTo.Ticks == tm && token.ValidTo > DateTime.UtcNow
                ? files.Download("recordings", issueOwnerId, issueId, recordingId)
                : Results.StatusCode(StatusCodes.Status403Forbidden));

        app.MapPost("/avatars", async (HttpContext context, UsersCatalog users, FilesStore files) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            var name = Guid.NewGuid().ToString("N");
            await files.Save(context.Request.Body, "avatars", name);
            return Results.Json(new { avatar = new { path = "/avatars/" + name } });
        });

        app.MapGet("/avatars/{name}", (string name, FilesStore files) => files.Download("avatars", name));

        app.MapPost("/logs/client/packages/{name}", async (string name, HttpContext context, FilesStore files) =>
        {
            if (!IsLogsCollector(context.Request))
                return Results.Unauthorized();
            await files.Save(context.Request.Body, "logs", name);
            return Results.Ok();
        });

        app.MapGet("/logs/client/packages/{name}", (string name, HttpContext context, FilesStore files) =>
            IsLogsCollector(context.Request) ? files.Download("logs", name) : Results.Unauthorized());
    }

    /// <summary>
    /// Logs packages come with Basic credentials of the "logs-collector" user; the password is not
    /// checked.
    /// </summary>
    private static bool IsLogsCollector(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return false;
        try
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..].Trim())).StartsWith("logs-collector:");
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
