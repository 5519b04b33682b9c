/*
 * Replaces a project's issue tree with the structure sent in an UpdateProject command. The handler
 * turns the flat list of issue entries, linked by parent id, into a Tree starting at the single
 * root. While building the tree it loads each issue with its help request and pending assignee
 * invitation to build ProjectIssueData. Entries not reachable from the root make it throw.
 * Otherwise it calls project.Update and saves the project. The attached and detached issue ids
 * that Update returns then drive membership changes and list-assignation notices, and lock
 * propagation runs on the project's mutating events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

public class UpdateProjectHandler : IHandleCommand<UpdateProject> {
    private readonly IProjectsRepository _projects;
    private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
    private readonly Issues.IIssuesRepository _issues;
    private readonly IssueHelpRequests.IIssueHelpRequestsRepository _issueHelpRequests;
    private readonly Issues.IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IssueListsAssignations.IssueListsAssignationService _issueListsAssignationService;

    public UpdateProjectHandler(
        IProjectsRepository projects,
        IPropagateProjectIssueLocks propagateProjectIssueLocksService,
        Issues.IIssuesRepository issues,
        IssueHelpRequests.IIssueHelpRequestsRepository issueHelpRequests,
        Issues.IIssueAssigneeInvitationRepository assigneeInvitations,
        IssueListsAssignations.IssueListsAssignationService issueListsAssignationService) {
        _projects = projects;
        _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
        _issues = issues;
        _issueHelpRequests = issueHelpRequests;
        _assigneeInvitations = assigneeInvitations;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(UpdateProject command) {

        var project = _projects.GetById(command.ProjectId);
        if (project == null) {
            throw new Exception($"Project {command.ProjectId} not found");
        }

        // Exactly one entry must have no parent; Single throws on zero or several, so the command
        // must name one root.
        var rootIssue = command.Issues.Single(x => x.ParentIssueId == null);
        // Unlike the transfer handler, the root keeps the sort order sent in the command.
        var tree = new Tree<Id<Issue>>(rootIssue.IssueId, rootIssue.SortOrder);
        var issues = new Dictionary<Id<Issue>, ProjectIssueData>();

        var issuesNote = new List<Issue>();

        var stack = new Stack<TreeNode<Id<Issue>>>();
        stack.Push(tree.Root);

        while (stack.TryPop(out var node)) {
            var processedIssueId = node.Id;
            // An id with no stored issue still stays in the tree and its children are still
            // walked, but it gets no entry in the data dictionary.
            var issue = _issues.GetById(processedIssueId);
            if (issue != null) {
                issuesNote.Add(issue);
                var issueHelpRequest = _issueHelpRequests.GetForIssue(node.Id);
                IssueAssigneeInvitation? assigneeInvitation = null;
                if (issue.PendingAssigneeInvitationId != null) {
                    assigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
                }

                // Data comes from the issue, its help request and its pending invitation;
                // IsHelpRequested falls back to false and PendingAssigneeId to null when those are
                // absent, and sort order comes from the command node.
                issues.Add(issue.Id, new ProjectIssueData {
                    Id = issue.Id,
                    AssigneeId = issue.AssigneeId,
                    Title = issue.Title,
                    State = Project.MapState(issue.State),
                    DueDate = issue.DueDate,
                    RequesterId = issue.RequesterId,
                    HasAssigneeInvitation = issue.PendingAssigneeInvitationId != null,
                    IsHelpRequested = issueHelpRequest?.HelpRequested ?? false,
                    WorkgroupId = issue.WorkgroupId,
                    PendingAssigneeId = assigneeInvitation?.DesignatedAcceptorUserId,
                    Watchers = issue.Watchers.ToList(),
                    SortOrder = node.SortOrder,
                });
            }

            // Children are found by scanning the whole command list for each popped node, so every
            // entry is checked once per tree node.
            foreach (var child in command.Issues.Where(x => x.ParentIssueId == processedIssueId)) {
                var newNode = node.AddChild(child.IssueId, child.SortOrder);
                stack.Push(newNode);
            }
        }

        var treeIssuesIds = tree.GetAllNodes()
            .Select(x => x.Id)
            .ToHashSet();

        // Any entry whose parent chain never reaches the root is rejected: with entries A (root),
        // B under A and C under a missing D, only A and B join the tree and the exception lists C.
        var issueIdsWithoutIssue = command
            .Issues
            .Where(i => !treeIssuesIds.Contains(i.IssueId!.Value))
            .Select(x => x.IssueId)
            .ToList();

        if (issueIdsWithoutIssue.Any()) {
            throw new Exception(
                "Issues not belonging to tree found: " +
                string.Join(", ", issueIdsWithoutIssue));
        }

        // Update returns which issue ids became attached to and detached from the project, driving
        // the two loops below.
        var updatedProjectResult = project.Update(
            command.EditorId,
            tree,
            issues);

        // The project is saved before any issue changes.
        _projects.Save(project, command);

        bool IssueIsAccessibleToEditor(Issue issue) => issue != null;

        var editor = new ProjectEditor(command.EditorId);

        var attachedIssues = updatedProjectResult.AttachedIssues;
        foreach (var IssueId in attachedIssues) {
            // Like detached issues, attached ones are null-checked; a missing issue id here
            // is skipped.
            var attachedIssue = _issues.GetById(IssueId);
            if (IssueIsAccessibleToEditor(attachedIssue)) {
                // Each attached issue is saved before the list assignation service hears of it.
                attachedIssue.AttachProject(editor, command.ProjectId);
                _issues.Save(attachedIssue, command);

                _issueListsAssignationService.IssueAttachedToProject(command.EditorId, attachedIssue, ApplicationTime.UtcNow, command);
            }
        }

        var detachedIssues = updatedProjectResult.DetachedIssues;
        foreach (var IssueId in detachedIssues) {
            var detachedIssue = _issues.GetById(IssueId);
            if (IssueIsAccessibleToEditor(detachedIssue)) {
                // Detached issues get the reverse treatment: membership removed, issue saved, then
                // the list service told.
                detachedIssue.DetachProject(editor, command.ProjectId);
                _issues.Save(detachedIssue, command);

                _issueListsAssignationService.IssueDetachedFromProject(command.EditorId, detachedIssue, ApplicationTime.UtcNow, command);
            }
        }

        // Lock propagation runs last, over the events this update raised on the project.
        _propagateProjectIssueLocksService.Execute(project.MutatingEvents, command);
    }

    private class ProjectEditor : ICanManageProjectBelonging {
        public ProjectEditor(Id<User> userId) {
            UserId = userId;
        }
        public Id<User> UserId { get; }
    }
}

public class UpdateProject : Command {
    protected UpdateProject() {}

    public UpdateProject(Id<Project> projectId, IReadOnlyList<UpdateProject.IssueData> issues, Id<User> editorId) {
        ProjectId = projectId;
        Issues = issues;
        EditorId = editorId;
    }

    public Id<Project> ProjectId { get; protected set; }
    public IReadOnlyList<UpdateProject.IssueData> Issues { get; protected set; }
    public Id<User> EditorId { get; protected set; }

    /// <summary>
    /// One node of the desired tree: a null ParentIssueId marks the root, and SortOrder becomes the
    /// node's order under its parent.
    /// </summary>
    public struct IssueData {
        public Id<Issue> IssueId { get; set; }
        public Id<Issue>? ParentIssueId { get; set; }
        public int SortOrder { get; set; }
    }
}
