/*
 * Handles the command that moves an issue to the soon stage. The editor's role is resolved first.
 * When the editor is also the requester, any pending assignee invitation, review and delegation
 * are undone under the requester role. A review that is still open is then withdrawn as the
 * assignee, the issue is marked active and saved, and the lifecycle is moved. The issue is saved
 * before the lifecycle is fetched, because the provider and the move both receive the updated
 * issue. The activity stream, the project issue data and the list assignation are written last,
 * after every domain change.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Application.Issues;

public class MoveIssueToSoon : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public DateTime MovedAt { get; set; }
}

public class MoveIssueToSoonHandler : IHandleCommand<MoveIssueToSoon>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public MoveIssueToSoonHandler(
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

    public void Handle(MoveIssueToSoon command)
    {
        // Asserts that a collaborator record exists for the editor, with ArgumentRequired as the
        // failure type, before anything is read or changed.
        Assert.ArgumentNotNull<ArgumentRequired>(_collaborators.GetByUserId(command.EditorId), "collaborator");

        var assignee = _userRoles.GetIssueAssignee(command.EditorId, command.IssueId);
        // The assignee role is the default editor; it is replaced by the requester role below when
        // the editor is the issue's requester.
        ICanEditIssue editor = assignee;
        
        var issue = _issues.GetById(command.IssueId);
        
        var activityStream = _activityStreams.GetForIssue(command.IssueId);
        
        if (issue.RequesterId == command.EditorId)
        {
            var requester = _userRoles.GetIssueRequester(command.EditorId, command.IssueId);
            editor = requester;
            
            if (issue.PendingAssigneeInvitationId.HasValue)
            {
                var invitation = _assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);
                
                // The cancellation is logged before Revert and DetachAssigneeInvitation run, so it
                // reads the designated acceptor from the invitation as loaded.
                activityStream.AddAssigneeInvitationCancelled(requester.UserId, invitation.DesignatedAcceptorUserId);
                
                invitation.Revert(requester);
                issue.DetachAssigneeInvitation(requester, invitation);
                
                _assigneeInvitations.Save(invitation, command);
            }

            if (issue.State == IssueState.Review)
            {
                issue.DeclineReview(requester);
                activityStream.AddReviewDeclined(requester.UserId, issue.AssigneeId);
            }

            if (issue.AssigneeId != issue.RequesterId)
            {
                // This is logged before RevertDelegation, so the entry names the assignee the
                // issue had at this point.
                activityStream.AddDelegationCancelled(command.EditorId, issue.AssigneeId);
                issue.RevertDelegation(requester);
            }
        }
        
        // This check runs after the requester branch, so it sees whatever state DeclineReview
        // left; if the issue is still in review, the review is withdrawn under the assignee role.
        if (issue.State == IssueState.Review)
        {
            issue.WithdrawReview(assignee);
            activityStream.AddReviewWithdrawn(assignee.UserId);
        }
        
        issue.MarkAsActive(editor);
        _issues.Save(issue, command);
        
        // The provider receives the issue after MarkAsActive and Save have been applied.
        var issueLifecycle = _issueLifecycleProvider.ProvideFor(command.EditorId, command.IssueId, issue);
        
        var result = issueLifecycle.MoveToSoon(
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

        _activityStreams.Save(activityStream, command);
        _projectIssueDataService.Synchronize(issue, command);
        // The stage passed on is the current stage from the result, whether or not the move
        // changed it.
        _issueListsAssignationService.MovedToSoon(command.EditorId, issue, result.CurrentStage, command.MovedAt, command);
    }
}
