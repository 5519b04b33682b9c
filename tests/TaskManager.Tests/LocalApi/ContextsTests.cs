/*
 * Creates a context and an issue and puts the context on the issue. It then checks both the
 * issue's contexts and the contexts list.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Personal contexts through the running program.
/// </summary>
public class ContextsTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task Context_CreatedAndPutOnAnIssue_IsListedAndReadBackOnTheIssue()
    {
        using var context = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("contexts"), new { name = "Home", color = "green" });
        Assert.Equal(HttpStatusCode.Created, context.StatusCode);
        var contextId = (string)JObject.Parse(await context.Content.ReadAsStringAsync())["id"]!;
        var issueId = await program.PostForId("issues", new { title = "Water the plants" });
        // The issue is created in the background, so it must exist before a context is put on it.
        await program.Until($"issues/{issueId}", issue => issue.Type == JTokenType.Object);

        using var put = await program.Http.PutAsync(SignedInProgram.Versioned($"issues/{issueId}/contexts/{contextId}"), null);
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);

        // Polls until the issue lists any context, then expects exactly the one just added.
        var issue = await program.Until($"issues/{issueId}", i => i["data"]?["contexts"]?.Any() == true);
        Assert.Equal(contextId, (string?)Assert.Single(issue!["data"]!["contexts"]!)["id"]);
        // Assert.Single with a filter checks that exactly one listed context has this id, whatever
        // else the list holds.
        var listed = Assert.Single(await program.GetJson("contexts"), c => (string?)c["id"] == contextId);
        Assert.Equal(("Home", "green"), ((string?)listed["name"], (string?)listed["color"]));
    }
}
