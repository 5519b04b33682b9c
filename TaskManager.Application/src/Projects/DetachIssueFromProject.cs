/*
 * Detaches an issue and all its descendant issues from a project, as named by a command carrying
 * the project, root issue and editor ids. The project aggregate computes the detached subtree. The
 * handler walks that subtree depth-first to collect every issue id and then saves the project. For
 * each issue that loads, it removes the project link, saves the issue, advances its lifecycle
 * stage and updates its list assignments. Lock propagation over the project's mutating events runs
 * last.
 */
using System;
using System.Collections.Generic;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

public class DetachIssueFromProject : Command
{
    public Id<Domain.Projects.Project> ProjectId { get; protected set; } = null!;
    public Id<Issue> IssueId { get; protected set; } = null!;
    public Id<Domain.Users.User> EditorId { get; protected set; } = null!;

    /// <summary>
    /// Leaves all three ids at their null-forgiven defaults until they are set through the
    /// protected setters.
    /// </summary>
    protected DetachIssueFromProject()
    {
    }

    public DetachIssueFromProject(Id<Domain.Projects.Project> projectId, Id<Issue> issueId, Id<Domain.Users.User> editorId)
    {
        ProjectId = projectId;
        IssueId = issueId;
        EditorId = editorId;
    }
}

public class DetachIssueFromProjectHandler(
    IProjectsRepository projects,
    IPropagateProjectIssueLocks propagateProjectIssueLocksService,
    IIssuesRepository issues,
    IssueListsAssignationService issueListsAssignationService,
    IIssueLifecyclesRepository lifecycles,
    IProvideIssueLifecycle lifecycleProvider,
    IHandleUserLocalTime userTimeService,
    IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService) : IHandleCommand<DetachIssueFromProject>
{
    public void Handle(DetachIssueFromProject command)
    {
        var project = projects.GetById(command.ProjectId);

        if (project == null)
        {
            throw new Exception($"Project {command.ProjectId} not found");
        }

        // Returns a tree rooted at the requested issue that holds every issue detached along with
        // it.
        var detachedIssuesTree = project.DetachIssueRecursively(command.EditorId, command.IssueId);

        var createdIssuesMatchedTree = new Tree<Id<Issue>>(detachedIssuesTree.Root.IssueId, detachedIssuesTree.Root.SortOrder);
        // Despite its name this is a stack, so the walk is depth-first. For a root R with children
        // A then B, both are pushed and B is popped first, so ids are collected as R, B and B's
        // descendants, then A and its descendants.
        var nodesQueue = new Stack<TreeNode<Id<Issue>>>();

        nodesQueue.Push(createdIssuesMatchedTree.Root);

        var detachedIssuesIds = new List<Id<Issue>>();

        while (nodesQueue.TryPop(out var node))
        {
            var issueId = node.Id;

            detachedIssuesIds.Add(issueId);

            // Each popped id is looked up again in the detached tree to read its children. Those
            // children are copied into the new tree and pushed so they get processed in turn.
            foreach (var createdIssue in detachedIssuesTree.FindIssue(issueId).Children)
            {
                var childTreeNode = node.AddChild(createdIssue.IssueId, createdIssue.SortOrder);
                nodesQueue.Push(childTreeNode);
            }
        }


        // The project is saved once, after the whole subtree has been collected.
        projects.Save(project, command);

        var editor = new ProjectEditor(command.EditorId);

        foreach (var issueId in detachedIssuesIds)
        {
            var issue = issues.GetById(issueId);

            // Ids whose issue loads as null are skipped.
            if (!IssueIsAccessibleToEditor(issue))
            {
                continue;
            }

            // Uses the command's project id to remove the link, whereas the deletion handler
            // passes the loaded project's id.
            issue!.DetachProject(editor, command.ProjectId);
            issues.Save(issue, command);

            moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);
            issueListsAssignationService.IssueDetachedFromProject(command.EditorId, issue, ApplicationTime.UtcNow, command);
        }

        propagateProjectIssueLocksService.Execute(project.MutatingEvents, command);

        bool IssueIsAccessibleToEditor(Issue? issue)
        {
            return issue is not null;
        }
    }

    /// <summary>
    /// Wraps the editor id as the party permitted to change project membership for DetachProject.
    /// </summary>
    private class ProjectEditor(Id<Domain.Users.User> userId) : ICanManageProjectBelonging
    {
        public Id<Domain.Users.User> UserId { get; } = userId;
    }
}
