/*
 * Moves an issue and the subtree beneath it from one project to another. The handler checks the
 * ids and loads the issue and both projects. It detaches the subtree from the source, walks the
 * returned tree to rebuild it as a Tree of ids with per-issue data, and attaches that to the
 * target. Both projects are saved before any issue is touched. Each moved issue then has its
 * project membership switched and its list assignations updated, and finally the mutating events
 * of both projects go to the lock propagation service.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

/// <summary>
/// Command naming the source and target projects, the issue to move and the user making the change;
/// the handler below rejects equal source and target.
/// </summary>
public class TransferIssueBetweenProjects : Command {
    protected TransferIssueBetweenProjects() {}

    public TransferIssueBetweenProjects(
        Id<Project> fromProjectId,
        Id<Project> toProjectId,
        Id<Issue> issueId,
        Id<User> editorId) {
        FromProjectId = fromProjectId;
        ToProjectId = toProjectId;
        IssueId = issueId;
        EditorId = editorId;
    }

    public Id<Project> ToProjectId { get; protected set; }
    public Id<Project> FromProjectId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> EditorId { get; protected set; }

}

public class TransferIssueBetweenProjectsHandler : IHandleCommand<TransferIssueBetweenProjects> {
    private readonly Issues.IIssuesRepository _issues;
    private readonly IProjectsRepository _projects;
    private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
    private readonly IssueListsAssignations.IssueListsAssignationService _issueListsAssignationService;

    public TransferIssueBetweenProjectsHandler(
        Issues.IIssuesRepository issues,
        IProjectsRepository projects,
        IPropagateProjectIssueLocks propagateProjectIssueLocksService,
        IssueListsAssignations.IssueListsAssignationService issueListsAssignationService) {
        _issues = issues;
        _projects = projects;
        _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(TransferIssueBetweenProjects command) {
        // Refuses a transfer within one project before anything is loaded or changed.
        if (command.FromProjectId == command.ToProjectId) {
            throw new Exception($"Cannot transfer issue between same project {command.FromProjectId}");
        }
        var issue = _issues.GetById(command.IssueId);
        if (issue == null) {
            throw new Exception($"Issue {command.IssueId} not found");
        }
        var fromProject = _projects.GetById(command.FromProjectId);
        if (fromProject == null) {
            throw new Exception($"Project {command.FromProjectId} not found");
        }
        var toProject = _projects.GetById(command.ToProjectId);
        if (toProject == null) {
            throw new Exception($"Project {command.ToProjectId} not found");
        }

        // Detaching first yields the removed subtree, whose nodes are read below for structure and
        // data.
        var projectTree = fromProject.DetachIssueRecursively(
            command.EditorId,
            issue.Id);

        var issues = new Dictionary<Id<Issue>, ProjectIssueData>();

        // The root gets sort order 0 in the target regardless of its order in the source.
        var tree = new Tree<Id<Issue>>(projectTree.Root.IssueId, 0);
        var stack = new Stack<TreeNode<Id<Issue>>>();
        stack.Push(tree.Root);

        // Depth-first walk with an explicit stack: each child is added under its parent node
        // before being pushed, so the copy keeps the source shape and sort orders even though
        // siblings are visited in reverse push order.
        while (stack.TryPop(out var node)) {
            var id = node.Id;
            var projectIssue = projectTree.FindIssue(id);
            // Dictionary.Add throws if the same id is reached twice.
            issues.Add(id, projectIssue.GetIssueData());

            foreach (var child in projectIssue.Children) {
                var newNode = node.AddChild(child.IssueId, child.SortOrder);
                stack.Push(newNode);
            }
        }

        // Issue links are updated below from the ids collected in the walk.
        toProject.AttachSubtree(
            command.EditorId,
            tree,
            issues);

        _projects.Save(fromProject, command);
        _projects.Save(toProject, command);

        // Counts any non-null issue as accessible, so issues that fail to load are skipped.
        bool IssueIsAccessibleToEditor(Issue issue) => issue != null;

        var editor = new ProjectEditor(command.EditorId);

        foreach (var issueId in issues.Keys) {
            var toUpdateIssue = _issues.GetById(issueId);
            if (IssueIsAccessibleToEditor(toUpdateIssue)) {
                // Detaches from the source before attaching to the target, with the editor wrapper
                // as the acting party.
                toUpdateIssue.DetachProject(editor, fromProject.Id);
                toUpdateIssue.AttachProject(editor, toProject.Id);

                _issueListsAssignationService.MovedBetweenProjects(command.EditorId, toUpdateIssue, ApplicationTime.UtcNow, command);
                _issues.Save(toUpdateIssue, command);
            }
        }

        // Both projects changed, so the events from each are propagated.
        _propagateProjectIssueLocksService.Execute(fromProject.MutatingEvents, command);
        _propagateProjectIssueLocksService.Execute(toProject.MutatingEvents, command);
    }

    /// <summary>
    /// Minimal ICanManageProjectBelonging carrying only the editor's user id, passed to
    /// DetachProject and AttachProject.
    /// </summary>
    private class ProjectEditor : ICanManageProjectBelonging {
        public ProjectEditor(Id<User> userId) {
            UserId = userId;
        }
        public Id<User> UserId { get; }
    }
}
