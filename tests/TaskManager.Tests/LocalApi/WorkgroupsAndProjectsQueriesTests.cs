/*
 * Runs the workgroup and project reads against the program the fixture starts. Each test either
 * sends commands over HTTP or pushes event streams onto the central server with PushStream, then
 * polls with Until, because both kinds of change take effect in the background. The two sync tests
 * take a changeId before they make their changes, then post it to sync under a different device
 * id, so the answer holds only what changed after that point. All tests share one program and one
 * user, so the assertions filter by their own ids.
 */
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// The workgroup and project reads through the running program: a workgroup's details read its
/// members and sections through the workgroup view, the projects list holds each project's
/// issues as a tree, and a state sync sends only the projects changed elsewhere.
/// </summary>
public class WorkgroupsAndProjectsQueriesTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task WorkgroupDetails_AfterACoworkerIsAdded_ListsBothMembersAndTheSections()
    {
        var workgroupId = await program.PostForId("workgroups", new { name = "Team", avatarColor = "green" });
        // Wait until the workgroup exists before the coworker is added.
        await program.Until($"workgroups/{workgroupId}", x => x.Type == JTokenType.Object);
        using var added = await program.Http.PutAsJsonAsync(SignedInProgram.Versioned($"workgroups/{workgroupId}/members/coworkers"),
            new { member = new { userId = "bob-1", email = "bob@example.com", displayName = "Bob" } });
        added.EnsureSuccessStatusCode();

        // Two members means the creator plus the coworker just added.
        var details = await program.Until($"workgroups/{workgroupId}", x => x["members"]!.Count() == 2);

        Assert.Equal("Team", (string)details!["name"]!);
        Assert.Equal([program.UserId, "bob-1"], details["members"]!.Select(x => (string)x["collaborator"]!["userId"]!).Order());
        // The sections come back in no order the test relies on, so they are sorted before the
        // comparison.
        Assert.Equal(["active", "resolved"], details["sections"]!.Select(x => (string)x["id"]!).Order());
    }

    [Fact]
    public async Task ProjectsList_AfterAnIssueIsAttached_HoldsItUnderTheProjectsRootIssue()
    {
        using var created = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("projects"), new { title = "Plan" });
        // The whole answer is kept because it holds both the project's id and its root issueId.
        var project = JObject.Parse(await created.Content.ReadAsStringAsync());
        var issueId = await program.PostForId("issues", new { title = "Step" });
        await program.Until($"issues/{issueId}", x => x.Type == JTokenType.Object);
        using var attached = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned($"projects/{project["id"]}/issues"), new { issueId });
        attached.EnsureSuccessStatusCode();

        // A tree of two entries holds the root issue and the attached one.
        var projects = await program.Until("projects",
            x => x.Any(p => (string)p["id"]! == (string)project["id"]! && p["tree"]!.Count() == 2));

        var tree = projects!.Single(p => (string)p["id"]! == (string)project["id"]!)["tree"]!;
        // The attached issue's parent must be the project's root issue.
        Assert.Equal((string)project["issueId"]!, (string)tree.Single(x => (string)x["issueId"]! == issueId)["parentIssueId"]!);
        Assert.Equal("Step", (string)tree.Single(x => (string)x["issueId"]! == issueId)["issueData"]!["title"]!);
    }

    [Fact]
    public async Task ProjectsRootIssue_WhenCloned_GivesACopyUnderThatRootIssue()
    {
        using var created = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("projects"), new { title = "Root" });
        var project = JObject.Parse(await created.Content.ReadAsStringAsync());
        // The root issue has to be readable before it can be cloned.
        await program.Until($"issues/{project["issueId"]}", x => x.Type == JTokenType.Object);

        using var cloned = await program.Http.PostAsync(SignedInProgram.Versioned($"issues/{project["issueId"]}/clone"), null);
        // The clone answer gives the copy under issueId, not id.
        var copyId = (string)JObject.Parse(await cloned.Content.ReadAsStringAsync())["issueId"]!;

        // Polls until any project's tree holds the copy, then picks this project's tree.
        var projects = await program.Until("projects", x => x.Any(p => p["tree"]!.Any(i => (string)i["issueId"]! == copyId)));
        var tree = projects!.Single(p => (string)p["id"]! == (string)project["id"]!)["tree"]!;
        Assert.Equal((string)project["issueId"]!, (string)tree.Single(x => (string)x["issueId"]! == copyId)["parentIssueId"]!);
    }

    [Fact]
    public async Task StateSync_AfterAProjectIsHiddenElsewhere_SendsThatProjectAlone()
    {
        var hiddenId = await program.PostForId("projects", new { title = "Hidden" });
        await program.PostForId("projects", new { title = "Kept" });
        await program.Until("projects", x => x.Count(p => (string)p["id"]! == hiddenId) == 1);
        // The changeId is taken before the push so that the sync reports only what came after it.
        var changeId = (string)(await program.GetJson("sync/current-state"))["changeId"]!;

        var visibilityId = $"pv:{hiddenId}:{program.UserId}";
        var visibility = new { Id = visibilityId, ProjectId = hiddenId, OwnerUserId = program.UserId };
        await program.PushStream("ProjectVisibilities", visibilityId,
            ("Projects.ProjectVisibilityCreated.v1", visibility), ("Projects.ProjectHidden.v1", visibility));
        // The events travel from the central server to the local API, hence the 30 second limit.
        await program.Until("projects", x => x.Any(p => (string)p["id"]! == hiddenId && (bool)p["isHidden"]!), 30);

        using var request = new HttpRequestMessage(HttpMethod.Post, SignedInProgram.Versioned("sync")) { Content = JsonContent.Create(new { changeId }) };
        // A different device id makes the program answer as it would to another device; the Kept
        // project is unchanged after changeId, so it must not appear.
        request.Headers.Add("X-Ping-Device-Id", "other-device");
        using var synced = await program.Http.SendAsync(request);
        var projects = JObject.Parse(await synced.Content.ReadAsStringAsync())["data"]!["projects"]!;

        Assert.Equal([(hiddenId, true)], projects.Select(p => ((string)p["id"]!, (bool)p["isHidden"]!)));
    }

    [Fact]
    public async Task StateSync_AfterWorkgroupsAreCreatedElsewhere_ListsThemLatestUsedFirst()
    {
        var changeId = (string)(await program.GetJson("sync/current-state"))["changeId"]!;
        var ids = new[] { "wg-first", "wg-second", "wg-third" };
        foreach (var id in ids)
        {
            await program.PushStream("Workgroups", id,
                ("Workgroups.WorkgroupCreated.v3", new { Id = id, Name = id, AvatarColor = "green", CreatorId = program.UserId }));
            // Waiting for each workgroup before pushing the next keeps the creation order fixed.
            await program.Until($"workgroups/{id}", x => x.Type == JTokenType.Object, 30);
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, SignedInProgram.Versioned("sync")) { Content = JsonContent.Create(new { changeId }) };
        request.Headers.Add("X-Ping-Device-Id", "other-device");
        using var synced = await program.Http.SendAsync(request);
        var popular = JObject.Parse(await synced.Content.ReadAsStringAsync())["data"]!["mostPopularWorkgroupsIds"]!;

        // Where keeps only this test's ids, because other tests in the class create workgroups
        // too; the latest created must come first.
        Assert.Equal(ids.Reverse(), popular.Select(x => (string)x!).Where(ids.Contains));
    }
}
