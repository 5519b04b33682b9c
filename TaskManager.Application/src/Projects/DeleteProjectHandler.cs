/*
 * Deletes a project and then unhooks every issue the deletion released. The project aggregate
 * decides whether deletion happens and which issues it detaches. Each issue that loads then drops
 * its project link, is saved, is moved to its next lifecycle stage and has its list assignments
 * updated. Lock propagation over the project's mutating events runs last.
 */
using System;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

public class DeleteProjectHandler(
    IIssuesRepository issues,
    IProjectsRepository projects,
    IPropagateProjectIssueLocks propagateProjectIssueLocksService,
    IssueListsAssignationService issueListsAssignationService,
    IIssueLifecyclesRepository lifecycles,
    IProvideIssueLifecycle lifecycleProvider,
    IHandleUserLocalTime userTimeService,
    IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService) : IHandleCommand<DeleteProject>
{
    public void Handle(DeleteProject command)
    {
        var project = projects.GetById(command.ProjectId);

        if (project == null)
        {
            throw new Exception($"Project {command.ProjectId} not found");
        }

        // Deletion is the project's own decision. When it reports nothing deleted, the handler
        // returns before saving, so no issue is touched.
        var result = project.Delete(command.EditorId);

        if (!result.Deleted)
        {
            return;
        }

        projects.Save(project, command);

        var editor = new ProjectRemover(command.EditorId);

        foreach (var issueId in result.DetachedIssues)
        {
            var issue = issues.GetById(issueId);

            // An issue id that loads as null is skipped instead of failing the whole command.
            if (!IssueIsAccessibleToEditor(issue))
            {
                continue;
            }

            issue!.DetachProject(editor, project.Id);
            issues.Save(issue, command);

            // The stage move and the list update run only after the issue has been saved without
            // its project link.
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
    /// Passes only the editor's id to DetachProject as the party allowed to change project
    /// membership.
    /// </summary>
    private class ProjectRemover(Id<Domain.Users.User> userId) : ICanManageProjectBelonging
    {
        public Id<Domain.Users.User> UserId { get; } = userId;
    }
}
