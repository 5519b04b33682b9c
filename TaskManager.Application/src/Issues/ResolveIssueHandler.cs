/*
 * Resolves an issue and persists everything the resolution touches. Handle loads the issue, then
 * its editor, pending assignee invitation, activity stream, help requests, workgroup and the
 * workgroup's ordering list, and hands them all to the resolving service. The service reports
 * whether the resolution went through. Help requests, the workgroup, the ordering list and the
 * activity stream are saved either way. The issue, its invitation, the lifecycle stage move,
 * project synchronization and list assignation happen only on success.
 */
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.EventSourcing.Commands;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Application.Workgroups;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Issues;

/// <summary>
/// Handles ResolveIssue commands by gathering collaborators for the resolving service and saving
/// the aggregates it changed.
/// </summary>
public class ResolveIssueHandler : IHandleCommand<ResolveIssue>
{
    private readonly IIssuesRepository _issues;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueHelpRequestsRepository _helpRequests;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IWorkgroupsRepository _workgroups;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly IIssuesListRepository _issuesLists;
    private readonly IResolveIssue _issueResolvingService;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public ResolveIssueHandler(
        IIssuesRepository issues,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IUserRolesRepository userRoles,
        IIssueHelpRequestsRepository helpRequests,
        ICollaboratorsRepository collaborators,
        IWorkgroupsRepository workgroups,
        IIssuesListRepository issuesLists,
        IIssueActivityStreamRepository activityStreams,
        IResolveIssue issueResolvingService,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _assigneeInvitations = assigneeInvitations;
        _userRoles = userRoles;
        _helpRequests = helpRequests;
        _collaborators = collaborators;
        _workgroups = workgroups;
        _issuesLists = issuesLists;
        _activityStreams = activityStreams;
        _issueResolvingService = issueResolvingService;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(ResolveIssue command)
    {
        var issue = _issues.GetById(command.Id);
        // An already resolved issue ends the command here, so a repeated ResolveIssue saves
        // nothing and logs nothing.
        if (issue.State == IssueState.Resolved)
        {
            return;
        }

        var resolvedAt = command.ResolvedAt;
        var editor = _collaborators.GetByUserId(command.EditorId);
        // The invitation is loaded only when the issue points at a pending one; otherwise null is
        // passed on to the resolving service.
        var assigneeInvitation = issue.PendingAssigneeInvitationId.HasValue ? _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value) : null;
        var activityStream = _activityStreams.GetForIssue(command.Id);

        var issueCollaborator = _userRoles.GetIssueCollaborator(editor.UserId, command.Id);
        var helpRequests = _helpRequests.GetForIssue(issue.Id);
        // Issues without a workgroup get a null workgroup, and then no ordering list is loaded
        // below.
        var workgroup = issue.WorkgroupId.HasValue ? _workgroups.GetById(issue.WorkgroupId.Value) : null;

        IssuesList? mainSection = null;
        if (workgroup != null)
        {
            // The workgroup decides which of its ordering lists holds this issue; that list is
            // loaded so the resolving service can change it.
            var mainSectionId = workgroup.GetIssueOrderListId(issue);
            mainSection = _issuesLists.GetById(mainSectionId);
        }
        // Looked up from the editor and the issue, separately from the helpRequests collection
        // loaded above, and passed alongside it.
        var helpRequest = _userRoles.GetHelpRequestEditor(editor.UserId, issue.Id);

        // Returns true only when the issue was actually resolved; the association bundles the
        // possibly null workgroup and ordering list.
        var issueResolved = _issueResolvingService.TryResolveIssue(issue, resolvedAt, editor, issueCollaborator, helpRequests, helpRequest, activityStream, assigneeInvitation, new IssueWorkgroupAssociation {
                Workgroup = workgroup,
                WorkgroupSectionOrder = mainSection,
            
            }
        );

        // Help requests and the workgroup are saved even when TryResolveIssue returned false.
        if (helpRequests != null)
        {
            _helpRequests.Save(helpRequests, command);
        }

        if (workgroup != null)
        {
            _workgroups.Save(workgroup, command);
        }

        if (issueResolved)
        {
            if (assigneeInvitation != null)
            {
                _assigneeInvitations.Save(assigneeInvitation, command);
            }

            _issues.Save(issue, command);

            // The stage move uses the current clock, while the list assignation below gets the
            // command's ResolvedAt.
            var result = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);
            _projectIssueDataService.Synchronize(issue, command);
            // Receives the stage the issue reached after the move, so it has to run after
            // MoveToNextStage.
            _issueListsAssignationService.IssueResolved(command.EditorId, issue, result.CurrentStage, resolvedAt, command);
        }

        if (mainSection != null)
        {
            // The ordering list is saved whether or not the issue was resolved.
            _issuesLists.Save(mainSection, command);
        }

        // Always saved last, so activity added by the resolving service is kept even when
        // resolution failed.
        _activityStreams.Save(activityStream, command);
    }
}
