/*
 * Removes a member from a workgroup. A missing workgroup throws, a non-member is silently ignored,
 * and a member who still has related issues blocks the removal. Otherwise, each issue with a
 * pending assignee invitation sent by the member is handled in turn: the invitation is handed to
 * the issue's requester, the issue moves on in its lifecycle, and its list assignation is updated.
 * The invitation, the issue and the project issue data are then saved. Only after this loop is the
 * collaborator removed and the workgroup saved.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueActivities;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

public class RemoveWorkgroupMemberHandler : IHandleCommand<RemoveWorkgroupMember>
{
	private readonly IWorkgroupsRepository _workgroups;
	private readonly IWorkgroupIssuesSelector _workgroupIssuesSelector;
	private readonly ICollaboratorsRepository _collaborators;
	private readonly IIssuesRepository _issues;
	private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
	private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
	private readonly IUserRolesRepository _userRoles;
	private readonly IIssueActivityStreamRepository _activityStreams;
	private readonly ISynchronizeProjectIssueData _projectIssueDataService;
	private readonly IssueListsAssignationService _issueListsAssignationService;

	public RemoveWorkgroupMemberHandler(IWorkgroupsRepository workgroups, IWorkgroupIssuesSelector workgroupIssuesSelector
		, ICollaboratorsRepository collaborators, IIssuesRepository issues, IIssueAssigneeInvitationRepository assigneeInvitations,
		IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService, IUserRolesRepository userRoles,
		IIssueActivityStreamRepository activityStreams,
		ISynchronizeProjectIssueData projectIssueDataService,
		IssueListsAssignationService issueListsAssignationService)
	{
		_workgroups = workgroups;
		_workgroupIssuesSelector = workgroupIssuesSelector;
		_collaborators = collaborators;
		_issues = issues;
		_moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
		_userRoles = userRoles;
		_activityStreams = activityStreams;
		_projectIssueDataService = projectIssueDataService;
		_issueListsAssignationService = issueListsAssignationService;
		_assigneeInvitations = assigneeInvitations;
	}

	public void Handle(RemoveWorkgroupMember command)
	{
		var workgroup = _workgroups.GetById(command.WorkgroupId);
		if (workgroup is null)
		{
			throw new InvalidOperation($"Workgroup {command.WorkgroupId} does not exist");
		}

		// Returning without an error means that repeating the removal for someone who is no longer
		// a member changes nothing.
		if (!workgroup.IsUserMember(command.MemberId))
		{
			return;
		}

		// Removal is refused outright while the member still has related issues in this workgroup.
		// The inviter loop below runs only when this query finds none.
		if (_workgroupIssuesSelector.HasMemberRelatedIssues(command.MemberId, command.WorkgroupId))
		{
			throw new InvalidOperation($"Cannot remove member {command.MemberId} with issues from workgroup {command.WorkgroupId}");
		}

		foreach (var issueId in _workgroupIssuesSelector.SelectIssuesWhereMemberIsInviter(command.MemberId, command.WorkgroupId))
		{
			var issue = _issues.GetById(issueId);
			// Missing or deleted issues, issues now in another workgroup, and issues with no
			// pending invitation are skipped and left untouched.
			if (issue is null || issue.IsDeleted)
			{
				continue;
			}
			if (issue.WorkgroupId != command.WorkgroupId)
			{
				continue;
			}
			if (!issue.PendingAssigneeInvitationId.HasValue)
			{
				continue;
			}

			var assigneeInvitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
			// Only invitations that are still pending and were sent by the departing member are
			// processed further.
			if (!assigneeInvitation.IsPending || assigneeInvitation.InviterId != command.MemberId)
			{
				continue;
			}

			// Resolved from the editor and the workgroup. It acts as the actor if the invitation
			// has to be detached from the issue.
			var issueManager = _userRoles.GetWorkgroupMembersManager(command.EditorId, command.WorkgroupId);
			var activityStream = _activityStreams.GetForIssue(issue.Id);

			if (assigneeInvitation.InviterId == command.MemberId)
			{
				// The invitation is handed over to the issue's requester instead of being
				// cancelled.
				assigneeInvitation.ChangeInviterTo(issue.RequesterId);
			}

			// IsPending is read again after the change of inviter. If the invitation is no longer
			// pending, the issue detaches it and the activity stream records a cancellation by the
			// manager.
			if (!assigneeInvitation.IsPending)
			{
				issue.DetachAssigneeInvitation(issueManager, assigneeInvitation);
				activityStream.AddAssigneeInvitationCancelled(issueManager.UserId);
			}

			// The invitation is saved whether or not it was detached above.
			_assigneeInvitations.Save(assigneeInvitation, command);

			// The list assignation receives the stage that the lifecycle move produced.
			// ApplicationTime.UtcNow is read separately for each of the two calls.
			var moveResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);
			_issueListsAssignationService.DelegationReverted(command.EditorId, issue, moveResult.CurrentStage, ApplicationTime.UtcNow, command);

			// The issue is saved after the lifecycle move and the list update, so their changes
			// are saved with it. The project sync is given the invitation's mutating events.
			_issues.Save(issue, command);
			_projectIssueDataService.Synchronize(issue, assigneeInvitation.MutatingEvents, command);
		}

		var collaborator = _collaborators.GetByUserId(command.MemberId);

		// This runs only after every inviter issue has been processed, so an exception inside the
		// loop stops the handler before the member is removed.
		workgroup.RemoveMember(command.EditorId, collaborator);
		_workgroups.Save(workgroup, command);
	}
}
