// Stand-in for the central server's AI services (transcriptions, issue parameters and summary
// recognition, AI issue assistance). No model runs here: every answer is taken from the request's
// own text, and input that holds no text is reported as not recognized.
using System.Text;
using System.Text.Json;

namespace CentralServer;

public static class AiRoutes
{
    private static readonly UTF8Encoding StrictUtf8 = new(false, throwOnInvalidBytes: true);

    public static void Map(WebApplication app)
    {
        // The audio is transcribed only when its bytes are plain UTF-8 text.
        app.MapPost("/transcriptions", async (HttpContext context, UsersCatalog users) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            var audio = body?.RootElement.Property("audio") is { ValueKind: JsonValueKind.String } value ? value.GetBytesFromBase64() : [];
            var text = TextOf(audio);
            return Results.Json(new { Transcription = text, Failed = text == null });
        });

        app.MapPost("/recognition/issue-parameters", async (HttpContext context, UsersCatalog users) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            var request = body!.RootElement;
            var collaborators = request.Property("collaborators") is { ValueKind: JsonValueKind.Array } list
                ? list.EnumerateArray().Select(c => (Id: c.Text("userId"), Name: c.Text("displayName"))).ToList()
                : [];
            return Results.Json(Parameters(request.Text("message") ?? "", collaborators));
        });

        app.MapPost("/recognition/images/issue-parameters", async (HttpContext context, UsersCatalog users) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            var form = await context.Request.ReadFormAsync();
            using var file = new MemoryStream();
            if (form.Files["file"] is { } image)
                await image.CopyToAsync(file);
            var text = TextOf(file.ToArray());
            return text == null ? Results.Content("null", "application/json") : Results.Json(Parameters(text, []));
        });

        // The summary is the input's first sentence.
        app.MapPost("/recognition/issue-summary", async (HttpContext context, UsersCatalog users) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            var input = (body?.RootElement.Text("input") ?? "").Trim();
            var end = input.IndexOfAny(['.', '!', '?', '\r', '\n']);
            return Results.Json(new { Text = end < 0 ? input : input[..(end + 1)].TrimEnd('\r', '\n') });
        });

        // The assistant answers a user's text with that text, and the opening message with the
        // issue's title; the issue's description lines are offered as replies.
        app.MapPost("/issues/{issueId}/ai-assistance/conversations/default/messages/user", async (string issueId, HttpContext context, UsersCatalog users) =>
        {
            if (users.Caller(context) == null)
                return Results.Unauthorized();
            using var body = await context.Request.ReadJson();
            var request = body!.RootElement;
            var issue = request.Property("Issue") ?? default;
            var options = (issue.Text("Description") ?? "")
                .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(line => new { Response = line, InputRequired = false, InputLabel = (string?)null })
                .ToArray();
            return Results.Json(new
            {
                Type = "response-proposal",
                Time = DateTime.UtcNow,
                Text = request.Text("Type") == "user-text" ? request.Text("Text") : issue.Text("Title"),
                Data = new Dictionary<string, object> { ["options"] = options },
            });
        });
    }

    /// <summary>
    /// First line is the title, the other lines the description; a collaborator whose name the
    /// text holds is the assignee.
    /// </summary>
    private static object Parameters(string message, IReadOnlyList<(string? Id, string? Name)> collaborators)
    {
        var lines = message.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return new
        {
            Title = lines.FirstOrDefault(),
            Description = lines.Length > 1 ? string.Join('\n', lines[1..]) : null,
            AssigneeId = collaborators.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.Name)
                && message.Contains(c.Name, StringComparison.OrdinalIgnoreCase)).Id,
            Deadline = (DateTime?)null,
            Reminder = (DateTime?)null,
            Emoji = (string?)null,
            SummaryText = lines.FirstOrDefault(),
        };
    }

    private static string? TextOf(byte[] bytes)
    {
        try
        {
            var text = StrictUtf8.GetString(bytes).Trim();
            return text.Length == 0 || text.Any(c => char.IsControl(c) && !char.IsWhiteSpace(c)) ? null : text;
        }
        catch (DecoderFallbackException)
        {
            return null;
        }
    }
}
