/*
 * Deletes an issue after first unwinding its links to a project, a pending assignee invitation and
 * a workgroup. If the issue or the editor's collaborator record is missing, the handler returns
 * without changing anything. When the issue belongs to a project, the project records the deletion
 * and is saved before the issue detaches from it. The project's mutating events are kept and used
 * to propagate issue locks only after the issue itself has been saved. A pending invitation is
 * reverted, saved and detached. The workgroup is detached, and the issue-list assignations are
 * told of the deletion last.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing;
using IssueEntity = TaskManager.Domain.Issues.Issue;
using IAmIssueRequester = TaskManager.Domain.Issues.IAmIssueRequester;
using Project = TaskManager.Domain.Projects.Project;
using User = TaskManager.Domain.Users.User;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using ProjectEntity = TaskManager.Domain.Projects.Project;

namespace TaskManager.Application.Issues;

public class DeleteIssueHandler : IHandleCommand<DeleteIssue>
{
    private readonly IIssuesRepository _issues;
    private readonly Collaborators.ICollaboratorsRepository _collaborators;
    private readonly IUserRolesRepository _userRoles;
    private readonly IProjectsRepository _projects;
    private readonly IPropagateProjectIssueLocks _propagateProjectIssueLocksService;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;

    private readonly IssueListsAssignationService _issueListsAssignationService;

    public DeleteIssueHandler(IIssuesRepository issues, Collaborators.ICollaboratorsRepository collaborators, IUserRolesRepository userRoles, IProjectsRepository projects, IPropagateProjectIssueLocks propagateProjectIssueLocksService, IIssueAssigneeInvitationRepository assigneeInvitations, IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _userRoles = userRoles;
        _projects = projects;
        _propagateProjectIssueLocksService = propagateProjectIssueLocksService;
        _assigneeInvitations = assigneeInvitations;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(DeleteIssue command)
    {
        IssueEntity? issue = _issues.GetById(command.Id);
        var editor = _collaborators.GetByUserId(command.EditorId);

        // A null issue or an unknown editor ends the command silently, with no exception and
        // nothing saved.
        if (issue == null || editor == null)
            return;

        IAmIssueRequester requester = _userRoles.GetIssueRequester(command.EditorId, command.Id);

        // Stays null when the issue has no project, which skips lock propagation at the end.
        IEnumerable<IEvent>? projectEvents = null;

        if (issue.ProjectId.HasValue)
        {
            Project project = _projects.GetById(issue.ProjectId.Value);
            project.IssueDeleted(command.EditorId, issue.Id);

            _projects.Save(project, command);

            issue.DetachProject(requester, issue.ProjectId.Value);
            // Read after the project has recorded IssueDeleted and been saved; propagation uses
            // these events later.
            projectEvents = project.MutatingEvents;
        }


        if (issue.PendingAssigneeInvitationId.HasValue)
        {
            var pendingAssigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);

            pendingAssigneeInvitation.Revert(requester);

            _assigneeInvitations.Save(pendingAssigneeInvitation, command);

            issue.DetachAssigneeInvitation(requester, pendingAssigneeInvitation);
        }

        if (issue.WorkgroupId.HasValue)
        {
            issue.DetachWorkgroup(requester);
        }

        // The issue is saved, together with the detachments applied above, only when Delete
        // returns true.
        if (issue.Delete(requester))
        {
            _issues.Save(issue, command);
        }

        if (projectEvents is not null)
        {
            _propagateProjectIssueLocksService.Execute(projectEvents, command);
        }

        // Called whatever Delete returned, with the same timestamp source used by the other
        // handlers.
        _issueListsAssignationService.IssueDeleted(command.EditorId, issue, ApplicationTime.UtcNow, command);
    }
}
