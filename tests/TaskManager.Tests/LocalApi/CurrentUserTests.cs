using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The signed-in user's own settings, avatar, virtual users and invitations, through the running
/// program.
/// </summary>
public class CurrentUserTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task TimeZone_Set_IsReadBack()
    {
        // The PUT answers 200, yet the read is still polled until it shows the new zone.
        using var set = await program.Http.PutAsJsonAsync(SignedInProgram.Versioned("users/current/timezone"), new { timeZone = "Europe/Warsaw" });
        Assert.Equal(HttpStatusCode.OK, set.StatusCode);

        var read = await program.Until("users/current/timezone", r => (string?)r["timeZone"] == "Europe/Warsaw");

        Assert.Equal("Europe/Warsaw", (string?)read!["timeZone"]);
    }

    [Fact]
    public async Task CurrentUser_AskedFromAPage_IsSharedWithALocalPageAlone()
    {
        // One outside site and one local page origin are tried in turn against the same endpoint;
        // both requests succeed, and only the local one gets the CORS header back.
        foreach (var (origin, shared) in new[] { ("https://site.example", false), ("http://localhost:3000", true) })
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, SignedInProgram.Versioned("users/current"));
            request.Headers.Add("Origin", origin);
            using var response = await program.Http.SendAsync(request);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The header must be present and hold exactly the request's origin; a header that is
            // missing or holds another value counts as not shared.
            Assert.Equal(shared, response.Headers.TryGetValues("Access-Control-Allow-Origin", out var allowed) && allowed.Single() == origin);
        }
    }

    [Fact]
    public async Task AiIssueEmojiSetting_Enabled_IsReadBackWithTheCurrentUser()
    {
        // A JSON Patch document that replaces /enabled with true, sent with the JSON Patch media
        // type.
        using var patch = new HttpRequestMessage(HttpMethod.Patch, SignedInProgram.Versioned("users/current/settings/ai-issue-emoji"))
        {
            Content = new StringContent("""[{"op":"replace","path":"/enabled","value":true}]""", System.Text.Encoding.UTF8, "application/json-patch+json"),
        };
        using var patched = await program.Http.SendAsync(patch);
        Assert.Equal(HttpStatusCode.Accepted, patched.StatusCode);

        // The PATCH is only accepted (202), so the current user is polled until the flag reads
        // true.
        var user = await program.Until("users/current", u => (bool)u["addAiIssueEmojis"]!["enabled"]!);

        Assert.True((bool)user!["addAiIssueEmojis"]!["enabled"]!);
    }

    [Fact]
    public async Task Avatar_Uploaded_IsReadBackFromTheCentralServer()
    {
        // The fixed bytes are written into the program's own application data folder, because the
        // upload request carries only a file path for the program to read from disk.
        var source = Path.Combine(program.AppData, "avatar.png");
        await File.WriteAllBytesAsync(source, Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));

        using var upload = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("users/current/avatar"), new { sourcePath = source });
        Assert.Equal(HttpStatusCode.Accepted, upload.StatusCode);

        // The upload runs in the background; the user's collaborator then names the stored avatar.
        var me = await program.Until("collaborators/me", c => c["avatarPath"]?.Type == JTokenType.String);
        var avatarPath = (string)me!["avatarPath"]!;
        Assert.StartsWith("local://api/avatars/", avatarPath);
        using var avatar = await program.Http.GetAsync(avatarPath["local://api/".Length..]);

        Assert.Equal(HttpStatusCode.OK, avatar.StatusCode);
        Assert.NotEmpty(await avatar.Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task VirtualUser_Created_IsListedAsACollaborator()
    {
        using var created = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("users/virtual"), new { displayName = "Virtual Val", email = "val@example.com" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var userId = (string)JObject.Parse(await created.Content.ReadAsStringAsync())["userId"]!;

        // The 201 answer comes before the collaborators view holds the new user, so the list is
        // polled for its id.
        var collaborators = await program.Until("collaborators", list => list.Any(c => (string?)c["userId"] == userId));

        var virtualUser = Assert.Single(collaborators!, c => (string?)c["userId"] == userId);
        Assert.True((bool)virtualUser["isVirtualUser"]!);
        Assert.Equal("Virtual Val", (string?)virtualUser["displayName"]);
    }

    [Fact]
    public async Task Invitation_Put_IsDispatchedToTheCentralServer()
    {
        using var invited = await program.Http.PutAsJsonAsync(SignedInProgram.Versioned("users/invitations"), new { email = "carol@example.com" });
        Assert.Equal(HttpStatusCode.OK, invited.StatusCode);

        var records = program.Central.Services.GetRequiredService<global::CentralServer.Records>();
        var deadline = DateTime.UtcNow.AddSeconds(15);
        // The invitation reaches the central server in the background, so its reports are polled
        // for up to 15 seconds; the assertion below also requires the report to carry the
        // signed-in user's id.
        while (!records.Reports.Any(r => r.Kind == "invitation" && r.Body == "carol@example.com") && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
        }

        Assert.Contains(records.Reports, r => r is { Kind: "invitation", Body: "carol@example.com" } && r.UserId == program.UserId);
    }
}

/// <summary>
/// A removal request queues the profile's destruction, so it gets a program of its own.
/// </summary>
public class UserRemovalRequestTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task RemovalRequest_IsSentToTheCentralServer()
    {
        using var requested = await program.Http.PutAsync(SignedInProgram.Versioned("users/current/removal/requests"), null);

        Assert.Equal(HttpStatusCode.Accepted, requested.StatusCode);
        // Checked with no polling, so the removal request must reach the central server before the
        // 202 answer returns.
        Assert.True(program.Central.Services.GetRequiredService<global::CentralServer.Records>().RemovalRequests.ContainsKey(program.UserId));
    }
}
