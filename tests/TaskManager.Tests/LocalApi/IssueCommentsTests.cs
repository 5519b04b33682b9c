/*
 * Each test creates an issue and a comment through AddComment and sends further commands. It then
 * polls the issue with Until and finds the comment with Comment. One test edits the comment text;
 * the other adds a Like, removes it and changes the title, then waits for both results.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Issue comments through the running program: edits and reactions are commands stored in the
/// user's queue and run in the background, so each is followed until the issue shows it.
/// </summary>
public class IssueCommentsTests : IClassFixture<SignedInProgram>
{
    private readonly SignedInProgram _program;

    public IssueCommentsTests(SignedInProgram program) => _program = program;

    [Fact]
    public async Task EditComment_ThenCommentShowsNewTextAndEditor()
    {
        var issueId = await _program.PostForId("issues", new { title = "Buy milk" });
        var commentId = await AddComment(issueId, "first");

        // The edit is sent as a multipart form with a text field, and the response is disposed
        // before the polling starts.
        using (var edited = await _program.Http.PostAsync(
                   SignedInProgram.Versioned($"issues/{issueId}/comments/{commentId}"),
                   new MultipartFormDataContent { { new StringContent("edited"), "text" } }))
        {
            Assert.Equal(HttpStatusCode.OK, edited.StatusCode);
        }

        var comment = Comment(await _program.Until($"issues/{issueId}",
            issue => (string?)Comment(issue, commentId)?["text"] == "edited"), commentId);

        Assert.Equal("edited", (string?)comment?["text"]);
        // The editor must be the signed-in user.
        Assert.Equal(_program.UserId, (string?)comment?["editor"]?["userId"]);
    }

    [Fact]
    public async Task RemoveReaction_ThenReactionIsGoneAndLaterCommandRuns()
    {
        var issueId = await _program.PostForId("issues", new { title = "Buy bread" });
        var commentId = await AddComment(issueId, "which bakery?");
        // Versioned adds a query string to the path, and the delete below relies on it: replacing
        // "/reactions?" with "/reactions/Like?" puts the reaction type before the query.
        var reactions = SignedInProgram.Versioned($"issues/{issueId}/comments/{commentId}/reactions");

        (await _program.Http.PutAsJsonAsync(reactions, new { reactionType = "Like" })).EnsureSuccessStatusCode();
        var liked = await _program.Until($"issues/{issueId}",
            issue => Comment(issue, commentId)?["reactions"]?.Any() == true);
        Assert.Equal("Like", (string?)Comment(liked, commentId)?["reactions"]?[0]?["reactionType"]);

        (await _program.Http.DeleteAsync(reactions.Replace("/reactions?", "/reactions/Like?"))).EnsureSuccessStatusCode();
        (await _program.Http.PutAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/title"), new { title = "Buy rye bread" }))
            .EnsureSuccessStatusCode();

        // Any() == false holds only when the comment and its reactions list both exist and the
        // list is empty. A missing comment gives null and keeps the poll going.
        var issue = await _program.Until($"issues/{issueId}",
            x => (string?)x["data"]?["title"] == "Buy rye bread" && Comment(x, commentId)?["reactions"]?.Any() == false);
        Assert.Equal("Buy rye bread", (string?)issue?["data"]?["title"]);
        Assert.Empty(Comment(issue, commentId)!["reactions"]!);
    }

    /// <summary>
    /// Posts the comment, reads its commentId from the answer and waits until the comment appears
    /// on the issue, so callers can act on it at once.
    /// </summary>
    private async Task<string> AddComment(string issueId, string text)
    {
        using var added = await _program.Http.PostAsync(SignedInProgram.Versioned($"issues/{issueId}/comments"),
            new MultipartFormDataContent { { new StringContent(text), "text" } });
        added.EnsureSuccessStatusCode();
        var commentId = (string)JObject.Parse(await added.Content.ReadAsStringAsync())["commentId"]!;
        await _program.Until($"issues/{issueId}", issue => Comment(issue, commentId) != null);
        return commentId;
    }

    /// <summary>
    /// Comments are entries of the issue's activity stream, found by commentId; any missing level
    /// gives null.
    /// </summary>
    private static JToken? Comment(JToken? issue, string commentId) =>
        issue?["data"]?["activityStream"]?.FirstOrDefault(x => (string?)x["commentId"] == commentId);
}
