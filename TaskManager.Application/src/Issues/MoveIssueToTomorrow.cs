/*
 * Handles the command that moves an issue into the "tomorrow" bucket for an editor. The editor
 * must be a collaborator; the handler then loads the assignee role, the issue and its activity
 * stream. A requester-editor first cancels a pending invitation, declines a review and reverts
 * delegation. Any remaining review is withdrawn by the assignee, and the issue is marked active
 * and saved. MoveToTomorrow then runs on the lifecycle, which is saved only on a stage change,
 * before the stream save, project sync and list assignation.
 */
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.Projects;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

/// <summary>
/// MovedAt is not read by the handler itself; it goes unchanged to MoveToTomorrow and
/// MovedToTomorrow.
/// </summary>
public class MoveIssueToTomorrow : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public DateTime MovedAt { get; set; }
}

/// <summary>
/// Same flow as the "soon" handler, but targets the "tomorrow" bucket.
/// </summary>
public class MoveIssueToTomorrowHandler : IHandleCommand<MoveIssueToTomorrow>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IIssueActivityStreamRepository _activityStreams;
    /// <summary>
    /// The handler only forwards this service to MoveToTomorrow and never calls it directly.
    /// </summary>
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    /// <summary>
    /// Each dependency is assigned as given; nothing is validated here.
    /// </summary>
    public MoveIssueToTomorrowHandler(
        IIssuesRepository issues, 
        ICollaboratorsRepository collaborators, 
        IIssueLifecyclesRepository issueLifecycles,
        IUserRolesRepository userRoles,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IProvideIssueLifecycle issueLifecycleProvider,
        IIssueActivityStreamRepository activityStreams,
        IHandleUserLocalTime userTimeService,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService
    )
    {
        _issues = issues;
        _collaborators = collaborators;
        _issueLifecycles = issueLifecycles;
        _userRoles = userRoles;
        _assigneeInvitations = assigneeInvitations;
        _issueLifecycleProvider = issueLifecycleProvider;
        _activityStreams = activityStreams;
        _userTimeService = userTimeService;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(MoveIssueToTomorrow command)
    {
        // Fails with ArgumentRequired when the editor has no collaborator record, before any state
        // is touched.
        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "collaborator");

        // Fetched for all editors. This role is used for MarkAsActive unless the requester branch
        // replaces it, and for withdrawing any review left open.
        var assignee = _userRoles.GetIssueAssignee(command.EditorId, command.IssueId);
        ICanEditIssue editor = assignee;
        
        var issue = _issues.GetById(command.IssueId);
        
        var activityStream = _activityStreams.GetForIssue(command.IssueId);
        
        // When the editor is the requester, editor becomes the requester role and the three
        // cancellations below may run.
        if (issue.RequesterId == command.EditorId)
        {
            var requester = _userRoles.GetIssueRequester(command.EditorId, command.IssueId);
            editor = requester;
            
            if (issue.PendingAssigneeInvitationId.HasValue)
            {
                var invitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
                
                // Logged while the invitation still carries its designated acceptor, before
                // Revert.
                activityStream.AddAssigneeInvitationCancelled(requester.UserId, invitation.DesignatedAcceptorUserId);
                
                invitation.Revert(requester);
                issue.DetachAssigneeInvitation(requester, invitation);
                
                // The invitation is persisted here, while the issue side of the detach waits for
                // the issue save further down.
                _assigneeInvitations.Save(invitation, command);
            }

            // Decline runs before RevertDelegation so it targets the delegate who asked for
            // review.
            if (issue.State == IssueState.Review)
            {
                issue.DeclineReview(requester);
                activityStream.AddReviewDeclined(requester.UserId, issue.AssigneeId);
            }

            // Equal ids mean no delegation exists, so nothing is logged or reverted.
            if (issue.AssigneeId != issue.RequesterId)
            {
                // Log before reverting so AssigneeId still names the delegate.
                activityStream.AddDelegationCancelled(command.EditorId, issue.AssigneeId);
                issue.RevertDelegation(requester);
            }
        }
        
        // Skipped when the requester branch already left the Review state.
        if (issue.State == IssueState.Review)
        {
            issue.WithdrawReview(assignee);
            activityStream.AddReviewWithdrawn(assignee.UserId);
        }

        // The editor here is the requester role after the requester branch, and the assignee role
        // otherwise.
        issue.MarkAsActive(editor);
        // Saved regardless of whether the lifecycle stage changes below.
        _issues.Save(issue, command);
        
        // Provided only after the issue is saved, with the updated issue passed in.
        var issueLifecycle = _issueLifecycleProvider.ProvideFor(command.EditorId, command.IssueId, issue);
        
        var result = issueLifecycle.MoveToTomorrow(
            _userTimeService,
            command.EditorId,
            command.IssueId,
            issue,
            command.MovedAt
        );
        
        // The lifecycle is saved only when the move changed it; the activity stream, project sync
        // and list assignation below always run.
        if (result.StageChanged)
        {
            _issueLifecycles.Save(issueLifecycle, command);
        }

        // The stream is saved once, with all entries added in this call.
        _activityStreams.Save(activityStream, command);
        _projectIssueDataService.Synchronize(issue, command);
        // The current stage is passed even when the move did not change it.
        _issueListsAssignationService.MovedToTomorrow(command.EditorId, issue, result.CurrentStage, command.MovedAt, command);
    }
}
