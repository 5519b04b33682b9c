/*
 * Accepts an issue for the editing user by finding the issue's pending assignee invitation and
 * accepting that invitation. AcceptIssueHandler only resolves the invitation id and hands off to
 * AcceptIssueAssigneeInvitationHandler. That handler marks the invitation and issue accepted and
 * saves both. It then records the acceptance in the issue's activity stream, moves the issue to
 * its next lifecycle stage, synchronizes project issue data and updates list assignations using
 * the stage that move returned.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Collaborators.Providers;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.Projects;

namespace TaskManager.Application.Issues;

public class AcceptIssue : Command
{
    /// <summary>
    /// With a protected parameterless constructor, code outside this class and its subclasses
    /// cannot create an AcceptIssue with new.
    /// </summary>
    protected AcceptIssue() { }
    
    public Id<Issue> Id { get; set; } = default!;
    public Id<User> EditorId { get; set; } = default!;
}
    
public class AcceptIssueHandler : IHandleCommand<AcceptIssue>
{
    private readonly IIssuesRepository _issues;
    private readonly IHandleCommand<AcceptIssueAssigneeInvitation> _acceptAssigneeInvitationHandler;
    
    public AcceptIssueHandler(IIssuesRepository issues, IHandleCommand<AcceptIssueAssigneeInvitation> acceptAssigneeInvitationHandler)
    {
        _issues = issues;
        _acceptAssigneeInvitationHandler = acceptAssigneeInvitationHandler;
    }

    public void Handle(AcceptIssue command)
    {
        var issue = _issues.GetById(command.Id);

        // An issue with no pending invitation has nothing to accept, so the command ends here and
        // nothing is saved.
        if (!issue.PendingAssigneeInvitationId.HasValue)
            return;

        // Passing the incoming command carries over its CommandId and AttemptId, so every save
        // made by the nested handler is tied to the original command and attempt.
        _acceptAssigneeInvitationHandler.Handle(new AcceptIssueAssigneeInvitation(command)
        {
            EditorId = command.EditorId,
            InvitationId = issue.PendingAssigneeInvitationId.Value
        });
    }
}

public class AcceptIssueAssigneeInvitation : Command
{
    public AcceptIssueAssigneeInvitation()
    {
    }

    /// <summary>
    /// Only CommandId and AttemptId are copied from the source command; InvitationId and EditorId
    /// must be set by the caller.
    /// </summary>
    public AcceptIssueAssigneeInvitation(Command sourceCommand)
    {
        CommandId = sourceCommand.CommandId;
        AttemptId = sourceCommand.AttemptId;
    }

    public Id<IssueAssigneeInvitation> InvitationId { get; set; } = default!;
    public Id<User> EditorId { get; set; } = default!;
}

public class AcceptIssueAssigneeInvitationHandler : IHandleCommand<AcceptIssueAssigneeInvitation>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IIssueAssigneeInvitationRepository _issueAssigneeInvitations;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public AcceptIssueAssigneeInvitationHandler(
        IIssuesRepository issues,
        ICollaboratorsRepository collaborators,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        IIssueAssigneeInvitationRepository issueAssigneeInvitations,
        IIssueActivityStreamRepository activityStreams,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _issueAssigneeInvitations = issueAssigneeInvitations;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(AcceptIssueAssigneeInvitation command)
    {
        var invitation = _issueAssigneeInvitations.GetById(command.InvitationId);
        var editor = _collaborators.GetByUserId(command.EditorId);
        // The invitation is accepted before the issue is even loaded; if Accept throws, the
        // handler stops before any save.
        invitation.Accept(editor);
        
        var issue = _issues.GetById(invitation.IssueId);
        var issueHistory = _activityStreams.GetForIssue(issue.Id);
        
        // The issue takes its new assignee from the accepted invitation; both aggregates are
        // changed in memory before either one is saved.
        issue.AcceptAssignee(command.EditorId, invitation);
        
        _issueAssigneeInvitations.Save(invitation, command);
        _issues.Save(issue, command);

        // The history entry records the collaborator's EditorUserId, the accepting user's id and
        // the issue's requester.
        issueHistory.AddAcceptedByAssignee(editor.EditorUserId, command.EditorId, issue.RequesterId);

        _activityStreams.Save(issueHistory, command);

        // This move must run before the list update below, because that update needs the
        // CurrentStage the move reports. ApplicationTime.UtcNow is read separately for each call,
        // so the two timestamps can differ slightly.
        var moveToNextStageResult = _moveIssueToNextLifecyclesStageService
            .MoveToNextStage(command, command.EditorId, issue, ApplicationTime.UtcNow);

        _projectIssueDataService
            .Synchronize(issue, command);

        _issueListsAssignationService.IssueAccepted(command.EditorId, issue,
            moveToNextStageResult.CurrentStage, ApplicationTime.UtcNow, command);
    }
}
