/*
 * Deletes a workgroup and detaches every issue that still belongs to it. Handle loads the
 * workgroup and asks it to delete itself; only when that returns true does it walk the workgroup's
 * issues and then save the workgroup. For each issue it removes workgroup contexts, detaches the
 * workgroup, cancels a pending assignee invitation and saves the issue. It then advances the
 * issue's lifecycle stage, updates list assignations, synchronizes project data and saves the
 * activity stream. Every save and service call receives the same command.
 */
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Issues;
using TaskManager.Application.Projects;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups
{
    public class DeleteWorkgroupHandler : IHandleCommand<DeleteWorkgroup>
    {
        private readonly IWorkgroupsRepository _workgroups;
        private readonly IIssuesRepository _issues;
        private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
        private readonly IUserRolesRepository _userRoles;
        private readonly IWorkgroupIssuesSelector _workgroupIssues;
        private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
        private readonly IIssueActivityStreamRepository _activityStreams;
        private readonly ISynchronizeProjectIssueData _projectIssueDataService;
        private readonly IssueListsAssignationService _issueListsAssignationService;
        private readonly IDetachIssueFromWorkgroupContextsService _detachIssueFromWorkgroupContextsService;

        public DeleteWorkgroupHandler(
            IWorkgroupsRepository workgroups,
            IIssuesRepository issues,
            IIssueAssigneeInvitationRepository assigneeInvitations,
            IUserRolesRepository userRoles,
            IWorkgroupIssuesSelector workgroupIssues,
            IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
            IIssueActivityStreamRepository activityStreams,
            ISynchronizeProjectIssueData projectIssueDataService,
            IssueListsAssignationService issueListsAssignationService,
            IDetachIssueFromWorkgroupContextsService detachIssueFromWorkgroupContextsService
        )
        {
            _workgroups = workgroups;
            _issues = issues;
            _assigneeInvitations = assigneeInvitations;
            _userRoles = userRoles;
            _workgroupIssues = workgroupIssues;
            _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
            _activityStreams = activityStreams;
            _projectIssueDataService = projectIssueDataService;
            _issueListsAssignationService = issueListsAssignationService;
            _detachIssueFromWorkgroupContextsService = detachIssueFromWorkgroupContextsService;
        }

        public void Handle(DeleteWorkgroup command)
        {
            var workgroup = _workgroups.GetById(command.Id);
            if (workgroup == null)
            {
                throw new InvalidOperation($"Workgroup {command.Id} does not exist");
            }

            // A false result from Delete skips all issue processing and the workgroup save. Issue
            // changes are saved before the workgroup itself.
            if (workgroup.Delete(command.EditorUserId))
            {
                HandleWorkgroupIssues(command);
                _workgroups.Save(workgroup, command);
            }
        }

        private void HandleWorkgroupIssues(DeleteWorkgroup command)
        {
            // Every returned id is re-checked below, so an id whose issue is missing, deleted or
            // in another workgroup is simply skipped.
            var workgroupIssueIds = _workgroupIssues.SelectAllIssues(command.Id);
            foreach (var issueId in workgroupIssueIds)
            {
                DetachWorkgroupFromIssue(issueId, command);
            }
        }

        private void DetachWorkgroupFromIssue(Id<Domain.Issues.Issue> issueId, DeleteWorkgroup command)
        {
            var issue = _issues.GetById(issueId);
            // Skips ids with no issue, deleted issues, and issues whose WorkgroupId differs from
            // the one being deleted, such as an issue moved to another workgroup. A null
            // WorkgroupId also fails the comparison and is skipped.
            if (issue == null || issue.IsDeleted || issue.WorkgroupId != command.Id)
            {
                return;
            }

            // The editor's manager role in this workgroup is resolved once per issue and used for
            // each domain change made to it.
            var editor = _userRoles.GetWorkgroupMembersManager(command.EditorUserId, command.Id);
            var activityStream = _activityStreams.GetForIssue(issue.Id);
            // WorkgroupId is read before DetachWorkgroup clears it.
            if (issue.WorkgroupId != null) {
                _detachIssueFromWorkgroupContextsService.DetachIssueFromAllWorkgroupContexts(issue.Id, issue.WorkgroupId.Value, command.EditorUserId, command);
            }
            issue.DetachWorkgroup(editor);
            // A pending invitation is cancelled after the detach. The activity stream records the
            // cancellation only when a designated acceptor exists; the invitation is then
            // reverted, unlinked from the issue, and saved before the issue.
            if (issue.PendingAssigneeInvitationId != null)
            {
                var invitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
                if (invitation.DesignatedAcceptorUserId != null)
                {
                    activityStream.AddAssigneeInvitationCancelled(editor.UserId, invitation.DesignatedAcceptorUserId);
                }
                invitation.Revert(editor);
                issue.DetachAssigneeInvitation(editor, invitation);
                _assigneeInvitations.Save(invitation, command);
            }
            
            // The issue is saved before the lifecycle move, list update and project sync, which
            // all work on this updated issue.
            _issues.Save(issue, command);

            // The stage returned here feeds WorkgroupDetached below, so these two calls must stay
            // in this order.
            var moveToNextStageResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(
                command,
                command.EditorUserId,
                issue,
                ApplicationTime.UtcNow
            );
            _issueListsAssignationService.WorkgroupDetached(
                command.EditorUserId,
                issue,
                moveToNextStageResult.CurrentStage,
                ApplicationTime.UtcNow,
                command
            );

            // The activity stream, which may now hold an invitation-cancelled entry, is saved
            // last.
            _projectIssueDataService.Synchronize(issue, command);
            _activityStreams.Save(activityStream, command);
        }
    }
}
