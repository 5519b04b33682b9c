/*
 * Moves an issue into a workgroup section and resolves or reopens it when the move crosses the
 * completed section. The handler loads the workgroup, issue, editor, pending assignee invitation,
 * activity stream, role objects and help requests up front. It lets the resolve or reopen service,
 * or the issue itself, change them, then saves each one with the command. The pending invitation
 * save, the lifecycle stage advance and the list-assignation notice run only when resolve or
 * reopen reports a state change. Help requests, the order list, the project issue data sync and
 * the activity stream are handled on every path.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;


namespace TaskManager.Application.Workgroups


{
    public class MoveIssueToSectionHandler: IHandleCommand<MoveIssueToSection>
    {
        private readonly IWorkgroupsRepository _workgroups;
        private readonly IIssuesRepository _issues;
        private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
        private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
        private readonly IUserRolesRepository _userRoles;
        private readonly IIssueHelpRequestsRepository _helpRequests;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly IIssueActivityStreamRepository _activityStreams;
        private readonly IResolveIssue _issueResolveService;
        private readonly IReopenIssue _issueReopenService;
        private readonly IIssuesListRepository _issuesLists;
        private readonly ISynchronizeProjectIssueData _projectIssueDataService;
        private readonly IssueListsAssignationService _issueListsAssignationService;

        public MoveIssueToSectionHandler(
            IWorkgroupsRepository workgroups, 
            IIssuesRepository issues, 
            IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
            IIssueAssigneeInvitationRepository assigneeInvitations,
            IUserRolesRepository userRoles,
            IIssueHelpRequestsRepository helpRequests,
            ICollaboratorsRepository collaborators,
            IGenerateIssueAssigneeInvitationId issueAssigneeInvitationIdGenerator,
            IIssueActivityStreamRepository activityStreams,
            IResolveIssue issueResolveService,
            IReopenIssue issueReopenService,
            IIssuesListRepository issuesLists,
            ISynchronizeProjectIssueData projectIssueDataService,
            IssueListsAssignationService issueListsAssignationService
)
        {
            _workgroups = workgroups;
            _issues = issues;
            _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
            _assigneeInvitations = assigneeInvitations;
            _userRoles = userRoles;
            _helpRequests = helpRequests;
            _collaborators = collaborators;
            _activityStreams = activityStreams;
            _issueResolveService = issueResolveService;
            _issueReopenService = issueReopenService;
            _issuesLists = issuesLists;
            _projectIssueDataService = projectIssueDataService;
            _issueListsAssignationService = issueListsAssignationService;
        }
        
        public void Handle(MoveIssueToSection command)
        {
            var workgroup = _workgroups.GetById(command.WorkgroupId);

            var issue = _issues.GetById(command.IssueId);

            var user = _collaborators.GetByUserId(command.EditorUserId);

            // The invitation is loaded only when the issue points at one. It goes to the resolve
            // service and is saved later only if the issue state actually changed.
            var pendingInvitation = issue.PendingAssigneeInvitationId != null 
                ? _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value) 
                : null;

            var activityStream = _activityStreams.GetForIssue(command.IssueId);

            var issueCollaborator = _userRoles.GetIssueCollaborator(user.UserId, command.IssueId);

            var helpRequests = _helpRequests.GetForIssue(issue.Id);

            // The order list is kept nullable. Later steps use `?.` and a null check, so a missing
            // list is skipped instead of failing.
            IssuesList? issueOrderList = null;
            var issueOrderListId = workgroup.GetIssueOrderListId(issue);
            issueOrderList = _issuesLists.GetById(issueOrderListId);

            var issueStateIsChanged = false;
            // Moving to the completed section means resolving. TryResolveIssue returns whether the
            // state really changed, and every later state-dependent step keys off that flag.
            if (command.SectionId == workgroup.CompletedSectionId)
            {
                var resolvedAt = command.MovedAt;
                var helpRequestEditor = _userRoles.GetHelpRequestEditor(user.UserId, issue.Id);
                issueStateIsChanged = _issueResolveService.TryResolveIssue(
                    issue, 
                    resolvedAt, 
                    user, 
                    issueCollaborator, 
                    helpRequests,
                    helpRequestEditor,
                    activityStream, 
                    pendingInvitation, 
                    new IssueWorkgroupAssociation()
                    {
                        Workgroup = workgroup,
                        WorkgroupSectionOrder = issueOrderList
                    });
            }
            else
            {
                // Only a Resolved issue is reopened. Moving an unresolved issue between other
                // sections leaves issueStateIsChanged false, so no invitation save, lifecycle
                // advance or list notice follows.
                if (issue.State == IssueState.Resolved)
                {
                    issueStateIsChanged = _issueReopenService.TryReopenIssue(issueCollaborator, issue, command.MovedAt, activityStream);
                }

                // Leaving the completed section drops the issue's entry from the workgroup order
                // list that GetIssueOrderListId picked for it.
                issueOrderList?.RemoveOrderForIssue(user, issue.Id);

                // The active section is treated as having no explicit assignation, so the issue's
                // section assignation is removed instead of being recorded as a move.
                if (command.SectionId == workgroup.ActiveSectionId)
                    issue.RemoveWorkgroupSectionAssignation(issueCollaborator.UserId, command.WorkgroupId, command.MovedAt);
                else
                    issue.MoveIssueToWorkgroupSection(command.EditorUserId, command.WorkgroupId, command.SectionId, command.MovedAt);
            }

            // Help requests are saved on both paths, because the resolve service receives them and
            // may change them.
            if (helpRequests != null)
                _helpRequests.Save(helpRequests, command);

            _workgroups.Save(workgroup, command);

            // The invitation is saved only when the state changed, since only the resolve call
            // received it.
            if (issueStateIsChanged && pendingInvitation != null) 
                _assigneeInvitations.Save(pendingInvitation, command);

            _issues.Save(issue, command);

            // This runs after the issue is saved. The stage returned by MoveToNextStage is passed
            // straight to StateChanged, so the lists see the new stage, not the old one.
            if (issueStateIsChanged)
            {
                var lifeCycleStageResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorUserId, issue, command.MovedAt);

                _issueListsAssignationService.StateChanged(command.EditorUserId,  issue, lifeCycleStageResult.CurrentStage, command.MovedAt, command);
            }

            if (issueOrderList != null)
                _issuesLists.Save(issueOrderList, command);

            // The project-side copy of the issue is synchronized after every move, even one that
            // only changes the section.
            _projectIssueDataService.Synchronize(issue, command);

            _activityStreams.Save(activityStream, command);
        }
    }
}
