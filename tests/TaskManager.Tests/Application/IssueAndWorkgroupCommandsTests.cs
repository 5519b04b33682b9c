using System;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.Domain.Workgroups;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.Application;

public class IssueAndWorkgroupCommandsTests
{
    private readonly ApplicationHarness _app = new();

    private Issue GetIssue(string id) => _app.Resolve<IIssuesRepository>().GetById(new Id<Issue>(id));

    private void CreateIssue(string id, string title, Id<Workgroup>? workgroupId = null) =>
        _app.Send(new CreateIssue
        {
            Id = new Id<Issue>(id), CreatorId = ApplicationHarness.OwnerId, Title = title, WorkgroupId = workgroupId,
            WorkgroupSectionId = workgroupId == null ? null : PredefinedSections.Defaults.ActiveSectionId
        });

    private void CreateWorkgroup(string id, string name) =>
        _app.Send(new CreateWorkgroup { Id = new Id<Workgroup>(id), Name = name, CreatorUserId = ApplicationHarness.OwnerId });

    private void Resolve(string id) =>
        _app.Send(new ResolveIssue { Id = new Id<Issue>(id), EditorId = ApplicationHarness.OwnerId, ResolvedAt = ApplicationTime.UtcNow });

    [Fact]
    public void Create_issue_stores_an_open_issue_of_the_creator()
    {
        CreateIssue("i1", "Buy milk");

        var issue = GetIssue("i1");
        Assert.Equal("Buy milk", issue.Title.ToString());
        Assert.Equal(IssueState.Open, issue.State);
        Assert.Equal(ApplicationHarness.OwnerId, issue.RequesterId);
        Assert.Equal(ApplicationHarness.OwnerId, issue.AssigneeId);
    }

    [Fact]
    public void Create_issue_refuses_an_id_already_in_use()
    {
        CreateIssue("i1", "Buy milk");

        Assert.Throws<InvalidOperation>(() => CreateIssue("i1", "Buy bread"));
        Assert.Equal("Buy milk", GetIssue("i1").Title.ToString());
    }

    [Fact]
    public void Resolve_issue_resolves_it_once()
    {
        CreateIssue("i1", "Buy milk");

        Resolve("i1");
        var stored = GetIssue("i1");
        Resolve("i1");

        Assert.Equal(IssueState.Resolved, GetIssue("i1").State);
        Assert.Equal(stored.UnmutatedVersion, GetIssue("i1").UnmutatedVersion);
    }

    [Fact]
    public void Create_workgroup_stores_it_with_its_creator_and_predefined_sections()
    {
        CreateWorkgroup("w1", "Home");

        var workgroup = _app.Resolve<IWorkgroupsRepository>().GetById(new Id<Workgroup>("w1"));
        Assert.Equal("Home", workgroup.Name);
        Assert.Equal([ApplicationHarness.OwnerId], workgroup.Members);
        Assert.Equal(PredefinedSections.Defaults.ActiveSectionId, workgroup.ActiveSectionId);
        Assert.Equal(PredefinedSections.Defaults.CompletedSectionId, workgroup.CompletedSectionId);
    }

    [Fact]
    public void Resolving_a_workgroup_issue_takes_it_out_of_its_section()
    {
        CreateWorkgroup("w1", "Home");
        CreateIssue("i1", "Buy milk", new Id<Workgroup>("w1"));
        Assert.Equal(PredefinedSections.Defaults.ActiveSectionId, GetIssue("i1").WorkgroupSectionId);

        Resolve("i1");

        var issue = GetIssue("i1");
        Assert.Equal(IssueState.Resolved, issue.State);
        Assert.Equal(new Id<Workgroup>("w1"), issue.WorkgroupId);
        Assert.Null(issue.WorkgroupSectionId);
    }

    [Fact]
    public void Deleting_a_workgroup_detaches_its_issues_from_the_workgroup_and_its_tags()
    {
        CreateWorkgroup("w1", "Home");
        CreateIssue("i1", "Buy milk", new Id<Workgroup>("w1"));
        var tagId = new Id<WorkgroupContext>("t1");
        _app.Resolve<IWorkgroupContextsRepository>().Save(new WorkgroupContext(tagId, new Id<Workgroup>("w1"), ApplicationHarness.OwnerId, "Shop", ""), null!);
        _app.Send(new AttachWorkgroupContext { ContextId = tagId, IssueId = new Id<Issue>("i1"), EditorId = ApplicationHarness.OwnerId });

        _app.Send(new DeleteWorkgroup { Id = new Id<Workgroup>("w1"), EditorUserId = ApplicationHarness.OwnerId });

        Assert.Null(GetIssue("i1").WorkgroupId);
        // A tag that no longer holds the issue has nothing to detach when it is deleted.
        var tag = _app.Resolve<IWorkgroupContextsRepository>().GetById(tagId);
        tag.Delete(ApplicationHarness.OwnerId);
        Assert.Empty(tag.MutatingEvents.OfType<TaskManager.Domain.WorkgroupContexts.Events.IssueDetachedFromWorkgroupContextV1>());
    }

    [Fact]
    public void A_new_assignee_keeps_their_original_name_and_a_reassigned_invitation_stays_pending_for_a_real_user()
    {
        _app.Send(new CreateIssueV2
        {
            Id = new Id<Issue>("i1"), CreatorId = ApplicationHarness.OwnerId, Title = "Buy milk",
            AssigneeId = new Id<User>("ann"), AssigneeDisplayName = "Ann", AssigneeOriginalDisplayName = "Ann Smith"
        });
        Assert.Equal("Ann Smith", _app.Resolve<ICollaboratorsRepository>().GetByUserId(new Id<User>("ann")).OriginalDisplayName);

        _app.Send(new ReassignIssues
        {
            FromUser = new Id<User>("ann"), ToUserId = new Id<User>("bob"), ToUserDisplayName = "Bob", IssuesIds = [new Id<Issue>("i1")]
        });

        var issue = GetIssue("i1");
        Assert.Equal(ApplicationHarness.OwnerId, issue.AssigneeId);
        var invitation = _app.Resolve<IIssueAssigneeInvitationRepository>().GetById(issue.PendingAssigneeInvitationId!.Value);
        Assert.Equal(new Id<User>("bob"), invitation.DesignatedAcceptorUserId);
        Assert.True(invitation.IsPending);
    }

    [Fact]
    public void Delegating_an_issue_to_another_workgroup_takes_it_out_of_the_old_sections_order()
    {
        CreateWorkgroup("w1", "Home");
        CreateWorkgroup("w2", "Work");
        CreateIssue("i1", "Buy milk", new Id<Workgroup>("w1"));
        var active = PredefinedSections.Defaults.ActiveSectionId;
        _app.Send(new SetSectionIssuesOrder
        {
            WorkgroupId = new Id<Workgroup>("w1"), SectionId = active, EditorUserId = ApplicationHarness.OwnerId,
            OrderedIssues = [new Id<Issue>("i1")], SetAt = ApplicationTime.UtcNow
        });

        _app.Send(new DelegateIssue
        {
            IssueId = new Id<Issue>("i1"), EditorId = ApplicationHarness.OwnerId, IssueAssigneeInvitationId = new("inv1"),
            WorkgroupId = new Id<Workgroup>("w2"), WorkgroupSectionId = active
        });

        Assert.Equal(new Id<Workgroup>("w2"), GetIssue("i1").WorkgroupId);
        var listId = _app.Resolve<IWorkgroupsRepository>().GetById(new Id<Workgroup>("w1")).GetSectionOrderListId(active);
        Assert.Empty(_app.Resolve<IIssuesListRepository>().GetById(listId).IssuesOrder);
    }
}
