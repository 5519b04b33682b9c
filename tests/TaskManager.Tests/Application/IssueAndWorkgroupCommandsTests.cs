/*
 * Each test drives the local API over HTTP through the shared SignedInProgram fixture, so issue
 * ids are distinct per test and per theory case ("del-1", "mv-today", ...) and no test depends on
 * another's data. Commands take effect asynchronously, so the helpers post a command and then poll
 * with program.Until until the resource shows the change, and tests assert on the token that Until
 * hands back. Send fails a test at the command itself when the API rejects it. OrderedInWorkgroup
 * reads the user's SQLite file through its own Autofac container, since the order entries are not
 * shown by the API.
 */
using System.Net.Http.Json;
using Autofac;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using TaskManager.Application;
using TaskManager.Local.Api.Infrastructure.DI;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.Tests.LocalApi;
using Xunit;

namespace TaskManager.Tests.Application;

/// <summary>
/// Issue and workgroup commands sent to the running local API with a signed-in user; each command
/// runs through the program's own handlers, permissions, repositories and SQLite store, and its
/// effect is read back from the API (or, where the API shows none, from the user's database
/// through the local API's read context).
/// </summary>
public class IssueAndWorkgroupCommandsTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    /// <summary>
    /// Waits until the new workgroup can be read back, so commands that name its id right after do
    /// not race its creation.
    /// </summary>
    private async Task<string> CreateWorkgroup(string name)
    {
        var id = await program.PostForId("workgroups", new { name });
        await program.Until($"workgroups/{id}", x => x.HasValues);
        return id;
    }

    private async Task CreateIssue(string id, string title, string? workgroupId = null, object? assignee = null)
    {
        // With no workgroup id the issue is created outside any workgroup; "active" is the same
        // section whose order the delegation test sets.
        var workgroup = workgroupId == null ? null : new { workgroupId, sectionId = "active" };
        (await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("issues"), new { id, title, workgroup, assignee })).Dispose();
        // The create response is disposed unread; waiting until the issue can be read back is what
        // confirms it exists.
        await program.Until($"issues/{id}", x => x.HasValues);
    }

    private async Task Send(HttpMethod method, string path, object? body = null)
    {
        // A null body sends the request with no content, as the resolve and delete commands need.
        using var response = await program.Http.SendAsync(new HttpRequestMessage(method, SignedInProgram.Versioned(path))
        {
            Content = body == null ? null : JsonContent.Create(body)
        });
        // A non-success status throws here, so a rejected command fails the test at once instead
        // of at a later wait.
        response.EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task DeletingAWorkgroup_DetachesItsIssuesFromTheWorkgroupAndItsContexts()
    {
        var workgroupId = await CreateWorkgroup("Garden");
        var contextId = await program.PostForId($"workgroups/{workgroupId}/contexts", new { name = "Tools" });
        await CreateIssue("del-1", "Buy a rake", workgroupId);
        await Send(HttpMethod.Post, $"issues/del-1/workgroup-contexts/{contextId}");
        // Waits for the context link, so the deletion starts from an issue that really has a
        // context and the empty-contexts check below cannot pass trivially.
        await program.Until("issues/del-1", x => x["data"]!["workgroupContexts"]!.HasValues);

        await Send(HttpMethod.Delete, $"workgroups/{workgroupId}");

        // Polls until the workgroup id is cleared; the contexts check then shows the deletion
        // detached the issue from the workgroup's contexts too.
        var issue = (await program.Until("issues/del-1", x => x["data"]!["workgroupId"]!.Type == JTokenType.Null))!["data"]!;
        Assert.Equal(JTokenType.Null, issue["workgroupId"]!.Type);
        Assert.Empty(issue["workgroupContexts"]!);
    }

    [Fact]
    public async Task ReassigningAVirtualUsersIssues_ToARealUser_LeavesThemPendingForThatUser()
    {
        var virtualUser = new { id = "3001", displayName = "Vic", originalDisplayName = "Victor Vale", isVirtualUser = true };
        await CreateIssue("re-1", "Call Vic", assignee: virtualUser);
        // Assigning a virtual user adds it as a collaborator with id 3001, which the reassignation
        // below moves from.
        await program.Until("issues/re-1", x => (string?)x["data"]!["assigneeUserId"] == "3001");
        // The new collaborator keeps the original display name it was given.
        var collaborators = await program.GetJson("collaborators");
        Assert.Equal("Victor Vale", (string?)collaborators.Single(x => (string?)x["userId"] == "3001")["originalDisplayName"]);

        await Send(HttpMethod.Post, "issues/reassignation",
            new { fromUser = new { userId = "3001" }, toUser = new { userId = "3002", displayName = "Bob", email = "bob@example.com" } });

        var issue = (await program.Until("issues/re-1", x => (string?)x["data"]!["assigneeUserId"] != "3001"))!["data"]!;
        // After reassigning to 3002 the issue is held by the signed-in user, with 3002 only named
        // as the pending assignee of an invitation.
        Assert.Equal(program.UserId, (string?)issue["assigneeUserId"]);
        Assert.Equal("3002", (string?)issue.SelectToken("assigneeInvitation.pendingAssigneeUserId"));
    }

    [Fact]
    public async Task DelegatingAnIssueToAnotherWorkgroup_RemovesItFromTheOldSectionsOrder()
    {
        var from = await CreateWorkgroup("Team A");
        var to = await CreateWorkgroup("Team B");
        await CreateIssue("dlg-1", "Plan", from);
        await Send(HttpMethod.Put, $"workgroups/{from}/sections/active/issues/order", new { orderedIssues = new[] { "dlg-1" } });
        // Expected true makes the helper wait until the order entry appears, so the delegation
        // starts from an issue that is ordered in the old workgroup.
        Assert.True(await OrderedInWorkgroup("dlg-1", from, expected: true));

        await Send(HttpMethod.Put, "issues/dlg-1/collaboration/delegate", new { workgroup = new { workgroupId = to, sectionId = "active" } });

        await program.Until("issues/dlg-1", x => (string?)x["data"]!["workgroupId"] == to);
        // Expected false waits until the entry is gone or 15 seconds pass; the helper then returns
        // what it last read, so this fails only if the entry stayed.
        Assert.False(await OrderedInWorkgroup("dlg-1", from, expected: false));
    }

    [Fact]
    public async Task IssuesAssignedToTwoNewPeopleOfTheSameName_GiveThemDistinctDisplayNames()
    {
        await CreateIssue("nm-1", "Water the plants", assignee: new { id = "3101", displayName = "Ann", email = "ann1@example.com" });
        await CreateIssue("nm-2", "Feed the cat", assignee: new { id = "3102", displayName = "Ann", email = "ann2@example.com" });

        // Waits until both new collaborators are listed before their names are compared.
        var collaborators = (await program.Until("collaborators", x => x.Count(c => (string?)c["userId"] is "3101" or "3102") == 2))!;
        // Which of the two gets the suffix is not asserted; sorting makes the check hold either
        // way ("Ann" sorts before "Ann(1)").
        Assert.Equal(["Ann", "Ann(1)"], collaborators.Where(c => (string?)c["userId"] is "3101" or "3102").Select(c => (string)c["displayName"]!).Order());
    }

    [Theory]
    [InlineData("today")]
    [InlineData("soon")]
    [InlineData("tomorrow")]
    public async Task MovingAnIssueWithAPendingInvitationToAList_RecordsTheRevertedDelegation(string list)
    {
        // The assignee is a new person, so the issue starts with a pending invitation for them.
        await CreateIssue($"mv-{list}", "Paint the fence", assignee: new { id = "3201", displayName = "Ben", email = "ben@example.com" });

        // The list command takes an array of issue ids, here one.
        await Send(HttpMethod.Put, $"issues/{list}", new[] { new { id = $"mv-{list}" } });

        Assert.True(await HasActivity($"mv-{list}", "IssueDelegationRevertedActivity"));
    }

    [Fact]
    public async Task DelayingAResolvedIssueIndefinitely_RecordsItsReopening()
    {
        await CreateIssue("inf-1", "Sweep the yard");
        await Send(HttpMethod.Put, "issues/inf-1/resolve");
        // Waits until the state reads 4, so the delay is sent only after the resolve has taken
        // effect.
        await program.Until("issues/inf-1", x => (int)x["data"]!["state"]! == 4);

        await Send(HttpMethod.Put, "issues/inf-1/setInfiniteDelay");

        Assert.True(await HasActivity("inf-1", "IssueReopenedActivity"));
    }

    /// <summary>Whether the issue's activity stream holds an activity of the type; waits a while for it.</summary>
    private async Task<bool> HasActivity(string issueId, string activityType)
    {
        // Has is both the condition Until waits on and the check applied to the issue it returns.
        bool Has(JToken x) => x["data"]!["activityStream"]!.Any(a => (string?)a["activityType"] == activityType);
        return Has((await program.Until($"issues/{issueId}", Has))!);
    }

    /// <summary>
    /// Whether the user's database holds an order entry of the issue in one of the workgroup's
    /// sections, read through the local API's read context; waits a while for the expected answer.
    /// </summary>
    private async Task<bool> OrderedInWorkgroup(string issueId, string workgroupId, bool expected)
    {
        // The user's database lies under the fixture's app data at
        // local/profiles/{userId}/local.db.
        var database = Path.Combine(program.AppData, "local", "profiles", program.UserId, "local.db");
        var builder = new ContainerBuilder();
        builder.RegisterModule<DatabaseModule>();
        // The profile gives the user id and a connection string to that file; its other values are
        // left empty.
        builder.RegisterInstance(new UserProfile(program.UserId, "", "", $"Data Source={database}", "", "", "", DateTime.MaxValue));
        await using var container = builder.Build();
        // Polls for up to 15 seconds, since the read model is updated after the command returns.
        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (true)
        {
            // A new lifetime scope for each attempt, disposed at the end of the loop body, so
            // every read starts from fresh scoped services.
            using var scope = container.BeginLifetimeScope();
            // Matching the list name's "@w:{workgroupId}" ending counts an entry in any section of
            // that workgroup.
            var ordered = await scope.Resolve<IMaterializedViewsReadContext>().View<IssueOrderListItemView>()
                .AnyAsync(x => x.IssueId == issueId && x.ListName.EndsWith("@w:" + workgroupId));
            // Returns once the answer is the expected one, or after the deadline with whatever was
            // read, leaving the caller's assertion to fail.
            if (ordered == expected || DateTime.UtcNow > deadline)
            {
                return ordered;
            }

            await Task.Delay(100);
        }
    }
}
