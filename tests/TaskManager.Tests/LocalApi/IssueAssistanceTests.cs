/*
 * Both tests share one signed-in program. The first creates an issue, waits until its view exists,
 * opens the default conversation, posts a user message and polls the history until it holds three
 * messages. The second posts a message to an issue id that does not exist and expects 404.
 */
using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The AI assistant conversation of an issue through the running program (the assistant answers
/// from the central server stand-in); its messages are recorded by a command run in the background.
/// </summary>
public class IssueAssistanceTests : IClassFixture<SignedInProgram>
{
    private readonly SignedInProgram _program;

    public IssueAssistanceTests(SignedInProgram program) => _program = program;

    [Fact]
    public async Task ConversationWithUserMessage_ThenHistoryHoldsAllMessages()
    {
        var issueId = await _program.PostForId("issues", new { title = "Plan the trip" });
        // The conversation is started only once the issue view holds data, so the issue exists
        // before the command runs.
        await _program.Until($"issues/{issueId}", issue => issue["data"] != null);
        var conversations = $"issues/{issueId}/ai-assistance/conversations";

        (await _program.Http.PostAsync(SignedInProgram.Versioned(conversations), null)).EnsureSuccessStatusCode();
        (await _program.Http.PostAsJsonAsync(SignedInProgram.Versioned($"{conversations}/default/messages/user"),
            new { type = "user-text", text = "which train?" })).EnsureSuccessStatusCode();

        var history = await _program.Until($"{conversations}/default", x => x.Count() == 3);

        // The history opens with a response proposal before any user message, and the user's text
        // is followed by one more proposal.
        Assert.Equal(["response-proposal", "user-text", "response-proposal"], history!.Select(x => (string)x["type"]!));
        Assert.Equal("which train?", (string?)history![1]["text"]);
    }

    [Fact]
    public async Task UserMessage_ForAnUnknownIssue_IsNotFound()
    {
        using var response = await _program.Http.PostAsJsonAsync(
            SignedInProgram.Versioned("issues/123456789/ai-assistance/conversations/default/messages/user"),
            new { type = "user-text", text = "which train?" });

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
