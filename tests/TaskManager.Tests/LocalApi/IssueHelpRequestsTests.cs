using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Help requests through the running program.
/// </summary>
public class IssueHelpRequestsTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task HelpRequest_FromANewHelper_IsReadBackOnTheIssueAndTheHelperKeepsTheOriginalName()
    {
        var issueId = await program.PostForId("issues", new { title = "Fix the fence" });
        await program.Until($"issues/{issueId}", issue => issue.Type == JTokenType.Object);

        // A helper the user does not know yet, whose display name differs from its original one.
        using var requested = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/helpRequest"),
            new { helper = new { userId = "bob-2", email = "bob@example.com", displayName = "Bob", originalDisplayName = "Robert Smith" } });
        Assert.Equal(HttpStatusCode.OK, requested.StatusCode);

        // helpRequested turns true once the queued request has run.
        var issue = await program.Until($"issues/{issueId}", i => i["data"]?["helpRequested"]?.Value<bool>() == true);
        Assert.Equal((program.UserId, "bob-2"),
            ((string?)issue!["data"]!["helpRequest"]?["helpRequesterUserId"], (string?)issue["data"]!["helpRequest"]?["helpProviderUserId"]));
        // The helper reaches the collaborators list separately, so it is polled on its own.
        var collaborators = await program.Until("collaborators", list => list.Any(c => (string?)c["userId"] == "bob-2"));
        var helper = Assert.Single(collaborators!, c => (string?)c["userId"] == "bob-2");
        // Both the display name and the original name are kept.
        Assert.Equal(("Bob", "Robert Smith"), ((string?)helper["displayName"], (string?)helper["originalDisplayName"]));
    }

    [Fact]
    public async Task HelpRequest_WithoutAHelper_GoesBackToTheIssuesRequester()
    {
        var issueId = await program.PostForId("issues", new { title = "Paint the shed" });
        await program.Until($"issues/{issueId}", issue => issue.Type == JTokenType.Object);

        // An empty body names no helper.
        using var requested = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/helpRequest"), new { });
        Assert.Equal(HttpStatusCode.OK, requested.StatusCode);

        var issue = await program.Until($"issues/{issueId}", i => i["data"]?["helpRequested"]?.Value<bool>() == true);
        // Without a helper, the provider is the requester, which is the signed-in user.
        Assert.Equal(program.UserId, (string?)issue!["data"]!.SelectToken("helpRequest.helpProviderUserId"));
    }
}
