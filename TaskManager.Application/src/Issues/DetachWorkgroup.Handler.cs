/*
 * Detaches an issue from a workgroup and then brings dependent data in line. A missing
 * collaborator for the editor fails with ArgumentRequired, and the editor acts through its
 * issue-delegation-manager role. Before the detach, a pending assignee invitation is checked
 * against the workgroup's members: its inviter may be handed back to the requester, and it is
 * reverted and detached when it has no designated acceptor or is meant for the requester. The
 * issue is then saved and removed from every workgroup context. It is moved to its next lifecycle
 * stage, and that stage feeds the list assignations before the project issue data is synchronized.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.EventSourcing.Commands;
using Collaborator = TaskManager.Domain.Collaborators.Collaborator;
using User = TaskManager.Domain.Users.User;

namespace TaskManager.Application.Issues;

public class DetachWorkgroupHandler : IHandleCommand<DetachWorkgroup>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IWorkgroupsRepository _workgroups;

    private readonly ISynchronizeProjectIssueData _projectIssueDataService;

    private readonly IssueListsAssignationService _issueListsAssignationService;

    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;

    private readonly IDetachIssueFromWorkgroupContextsService _detachIssueFromWorkgroupContextsService;


    public DetachWorkgroupHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators, IIssueAssigneeInvitationRepository assigneeInvitations, IUserRolesRepository userRoles, IWorkgroupsRepository workgroups, ISynchronizeProjectIssueData projectIssueDataService, IssueListsAssignationService issueListsAssignationService, IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService, IDetachIssueFromWorkgroupContextsService detachIssueFromWorkgroupContextsService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _assigneeInvitations = assigneeInvitations;
        _userRoles = userRoles;
        _workgroups = workgroups;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _detachIssueFromWorkgroupContextsService = detachIssueFromWorkgroupContextsService;
    }

    public void Handle(DetachWorkgroup command)
    {
        Issue issue = _issues.GetById(command.IssueId);
        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "collaborator");

        ICanManageIssueDelegation issueDelegationManager = _userRoles.GetIssueDelegationManager(command.EditorId, command.IssueId);

        if (issue.PendingAssigneeInvitationId.HasValue)
        {
            var assigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
            var workgroup = _workgroups.GetById(command.WorkgroupId);
            // Members of the workgroup named by the command, excluding the issue requester.
            var excludeUserIds =
                workgroup.Members.Except([issue.RequesterId]);

            var memberIds = new HashSet<Id<User>>(excludeUserIds);

            // The designated acceptor is also dropped, so memberIds holds the members who are
            // neither requester nor acceptor.
            if (assigneeInvitation.DesignatedAcceptorUserId != null)
                memberIds.Remove(assigneeInvitation.DesignatedAcceptorUserId.Value);

            // For example, with members {A, B, R}, requester R and acceptor B, memberIds is {A}:
            // an inviter A is replaced by R, while an inviter B or R is kept.
            if (memberIds.Contains(assigneeInvitation.InviterId))
            {
                assigneeInvitation.ChangeInviterTo(issue.RequesterId);
            }

            // An invitation addressed to a specific user other than the requester stays attached
            // to the issue; any other invitation is reverted and detached.
            if (assigneeInvitation.DesignatedAcceptorUserId == null ||
                assigneeInvitation.DesignatedAcceptorUserId == issue.RequesterId)
            {
                assigneeInvitation.Revert(issueDelegationManager);
                issue.DetachAssigneeInvitation(issueDelegationManager, assigneeInvitation);
            }


            // Saved in both branches, because the inviter may have changed even when the
            // invitation stays attached.
            _assigneeInvitations.Save(assigneeInvitation, command);
        }

        issue.DetachWorkgroup(issueDelegationManager);
        _issues.Save(issue, command);

        _detachIssueFromWorkgroupContextsService.DetachIssueFromAllWorkgroupContexts(command.IssueId, command.WorkgroupId, command.EditorId, command);

        // Runs after the issue is saved and removed from the contexts; its CurrentStage is passed
        // on to WorkgroupDetached.
        IMoveToNextStageResult moveToNextStageResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

        _issueListsAssignationService.WorkgroupDetached(command.EditorId, issue, moveToNextStageResult.CurrentStage, ApplicationTime.UtcNow, command);

        _projectIssueDataService.Synchronize(issue, command);
    }
}
