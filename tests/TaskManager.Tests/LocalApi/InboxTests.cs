/*
 * Creates an issue through quick add and polls the inbox until an item for that issue appears,
 * then checks the item's subcategory.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The inbox of the running local API, fed by the issue notifications the program's own
/// commands raise.
/// </summary>
public class InboxTests : IClassFixture<SignedInProgram>
{
    private readonly SignedInProgram _program;

    public InboxTests(SignedInProgram program)
    {
        _program = program;
    }

    [Fact]
    public async Task QuickAddIssue_ThenListedInInbox()
    {
        // The source query parameter marks the issue as quick-added, and the inbox item's
        // subcategory is expected to repeat it.
        using var created = await _program.Http.PostAsJsonAsync(SignedInProgram.Versioned("issues?source=QuickAdd"), new { title = "Buy milk" });
        Assert.Equal(HttpStatusCode.Accepted, created.StatusCode);
        var issueId = (string)JObject.Parse(await created.Content.ReadAsStringAsync())["id"]!;

        var inbox = await _program.Until("inbox", items => items.Any(x => (string?)x["data"]?["issue"]?["id"] == issueId));

        // Exactly one inbox item may point at this issue.
        var item = Assert.Single(inbox!, x => (string?)x["data"]?["issue"]?["id"] == issueId);
        Assert.Equal("QuickAdd", (string?)item["subcategory"]);
    }
}
