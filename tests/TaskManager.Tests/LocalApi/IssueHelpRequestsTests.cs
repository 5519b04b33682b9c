/*
 * Tests help requests in two ways. The first class posts help requests to the running program and
 * polls the issue and collaborators views until they show the result. The second class feeds
 * resolved events straight to IssueHelpRequestsObserver, over doubles that collect every command
 * it dispatches.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using TaskManager.Application;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;
using TaskManager.Infrastructure.Views;
using TaskManager.Tests.ClientApi;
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

        // The helper is not yet a collaborator; the request carries its id, email and both of its
        // names, which are read back from the collaborators view below.
        using var requested = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/helpRequest"),
            new { helper = new { userId = "bob-2", email = "bob@example.com", displayName = "Bob", originalDisplayName = "Robert Smith" } });
        Assert.Equal(HttpStatusCode.OK, requested.StatusCode);

        var issue = await program.Until($"issues/{issueId}", i => i["data"]?["helpRequested"]?.Value<bool>() == true);
        // The signed-in user is the requester and the new helper the provider, compared as one
        // tuple.
        Assert.Equal((program.UserId, "bob-2"),
            ((string?)issue!["data"]!["helpRequest"]?["helpRequesterUserId"], (string?)issue["data"]!["helpRequest"]?["helpProviderUserId"]));
        var collaborators = await program.Until("collaborators", list => list.Any(c => (string?)c["userId"] == "bob-2"));
        var helper = Assert.Single(collaborators!, c => (string?)c["userId"] == "bob-2");
        Assert.Equal(("Bob", "Robert Smith"), ((string?)helper["displayName"], (string?)helper["originalDisplayName"]));
    }

    [Fact]
    public async Task HelpRequest_WithoutAHelper_GoesBackToTheIssuesRequester()
    {
        var issueId = await program.PostForId("issues", new { title = "Paint the shed" });
        await program.Until($"issues/{issueId}", issue => issue.Type == JTokenType.Object);

        // An empty body names no helper; the assertion below expects the signed-in user as the
        // provider.
        using var requested = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/helpRequest"), new { });
        Assert.Equal(HttpStatusCode.OK, requested.StatusCode);

        var issue = await program.Until($"issues/{issueId}", i => i["data"]?["helpRequested"]?.Value<bool>() == true);
        Assert.Equal(program.UserId, (string?)issue!["data"]!.SelectToken("helpRequest.helpProviderUserId"));
    }
}

/// <summary>
/// The observer that resets the help requests of the issues a batch of events changed, over a double
/// of its commands dispatcher that keeps the commands sent.
/// </summary>
public class IssueHelpRequestsObserverTests
{
    /// <summary>
    /// One object serves as both constructor dependencies, and every builder returns the same
    /// SentCommands, so all commands from every batch land in one list.
    /// </summary>
    private class Doubles : IViewRepositoryOptions, IBuildLocalPolicyCommandsDispatcher
    {
        public readonly SentCommands Sent = new();

        public bool UseOnlyCache => false;
        public void AppendSourceEvent(IEvent @event) { }
        public IDispatchCommand BuildForEvent(UserProfile userProfile, IEvent @event) => Sent;
        public IDispatchCommand BuildForEvents(UserProfile userProfile, IEnumerable<IEvent> events) => Sent;
        public IDispatchCommand Build(UserProfile userProfile) => Sent;
    }

    [Fact]
    public void SecondBatch_ResetsOnlyTheIssuesItChanged()
    {
        var doubles = new Doubles();
        var observer = new IssueHelpRequestsObserver(new UserProfile("u1", "Me", Path.GetTempPath(), "", "", "", "", DateTime.MaxValue), doubles, doubles);

        // Each batch holds one resolved event and is closed by AcceptChanges before the next
        // begins.
        observer.When(new IssueResolvedV4("first", "u1", IssueState.Resolved, false, DateTime.UtcNow));
        observer.AcceptChanges();
        observer.When(new IssueResolvedV4("second", "u1", IssueState.Resolved, false, DateTime.UtcNow));
        observer.AcceptChanges();

        // The whole sequence must equal first then second, so an issue from the first batch sent
        // again with the second would fail the test.
        Assert.Equal(["first", "second"], doubles.Sent.Sent.OfType<ResetHelpRequests>().Select(x => (string)x.IssueId));
    }
}
