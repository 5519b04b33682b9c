/*
 * Splits one project in two by moving a subtree of issues, rooted at a chosen issue, into a newly
 * created project. The handler detaches the subtree from the source project, rebuilds it as a tree
 * with its sort orders, and collects each issue's project data. It then creates the new project
 * from that tree and saves both projects. Next it moves each stored issue from the source project
 * to the new one and updates its list assignations. Lock and unlock events raised by both projects
 * are propagated last.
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
/// Carries the id to give the new project, the project to split, the issue whose subtree moves, and
/// the user acting as creator and editor.
/// </summary>
public class SplitProject : Command
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<Project> SourceProjectId { get; protected set; }
    public Id<Issue> SplitFromIssueId { get; protected set; }
    public Id<User> CreatorId { get; protected set; }

    protected SplitProject()
    {
    }

    public SplitProject(
        Id<Project> projectId,
        Id<Project> sourceProjectId,
        Id<Issue> splitFromIssueId,
        Id<User> creatorId)
    {
        ProjectId = projectId;
        SourceProjectId = sourceProjectId;
        SplitFromIssueId = splitFromIssueId;
        CreatorId = creatorId;
    }
}

public class SplitProjectHandler : IHandleCommand<SplitProject> {
    private readonly IProjectsRepository _projects;
    private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
    private readonly Issues.IIssuesRepository _issues;
    private readonly IssueListsAssignations.IssueListsAssignationService _issueListsAssignationService;

    public SplitProjectHandler(
        IProjectsRepository projects,
        IPropagateProjectIssueLocks propagateProjectIssueLocksService,
        Issues.IIssuesRepository issues,
        IssueListsAssignations.IssueListsAssignationService issueListsAssignationService) {
        _projects = projects;
        _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
        _issues = issues;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(SplitProject command) {
        var project = _projects.GetById(command.SourceProjectId);
        if (project == null) {
            // A missing source project aborts the split before anything is changed.
            throw new Exception($"Project {command.SourceProjectId} not found");
        }

        // The issue and all its descendants are removed from the source project, which records
        // this among its pending events for the later save.
        var projectTree = project.DetachIssueRecursively(
            command.CreatorId,
            command.SplitFromIssueId);

        var issues = new Dictionary<Id<Issue>, ProjectIssueData>();

        var newProjectRootIssue = projectTree.Root;
        var tree = new Tree<Id<Issue>>(newProjectRootIssue.IssueId, newProjectRootIssue.SortOrder);
        // Depth-first walk with a stack; children are visited in reverse push order, but each node
        // keeps its SortOrder, so visiting order does not affect the built tree.
        var stack = new Stack<TreeNode<Id<Issue>>>();
        stack.Push(tree.Root);

        while (stack.TryPop(out var node)) {
            var id = node.Id;
            var issue = projectTree.FindIssue(id);
            // Dictionary.Add throws if the same issue id is reached twice, so a subtree that
            // repeats an issue stops the split here before any save.
            issues.Add(id, issue.GetIssueData());

            foreach (var child in issue.Children) {
                var newNode = node.AddChild(child.IssueId, child.SortOrder);
                stack.Push(newNode);
            }
        }

        // The new project is created from the root issue's data alone, then Update supplies the
        // full tree and data for every issue.
        var newProject = new Project(
            command.ProjectId,
            command.CreatorId,
            issues[tree.Root.Id]);

        newProject.Update(
            command.CreatorId,
            tree,
            issues);

        // Both projects are saved before any issue is moved.
        _projects.Save(project, command);
        _projects.Save(newProject, command);

        // Issues that fail to load are skipped; every loaded issue is moved.
        bool IssueIsAccessibleToEditor(Issue issue) => issue != null;

        // The creator is the editor for every detach and attach below.
        var editor = new ProjectEditor(command.CreatorId);

        foreach (var issueId in issues.Keys) {
            var issue = _issues.GetById(issueId);
            if (IssueIsAccessibleToEditor(issue)) {
                issue.DetachProject(editor, command.SourceProjectId);
                issue.AttachProject(editor, command.ProjectId);

                // Each moved issue's list assignations are updated with the current application
                // time, and the issue is then saved.
                _issueListsAssignationService.MovedBetweenProjects(command.CreatorId, issue, ApplicationTime.UtcNow, command);
                _issues.Save(issue, command);
            }
        }

        // Both projects' pending events are scanned, so lock or unlock events from either side of
        // the split reach their issues.
        _propagateProjectIssueLocksService.Execute(project.MutatingEvents, command);
        _propagateProjectIssueLocksService.Execute(newProject.MutatingEvents, command);
    }

    /// <summary>
    /// Carries only the creator's user id, as the ICanManageProjectBelonging that DetachProject and
    /// AttachProject require.
    /// </summary>
    private class ProjectEditor : ICanManageProjectBelonging {
        public ProjectEditor(Id<User> userId) {
            UserId = userId;
        }
        public Id<User> UserId { get; }
    }
}
