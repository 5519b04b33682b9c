/*
 * Records that one collaborator pinged another about an issue. The handler checks that the issue
 * and both collaborators exist. It loads or creates the issue's ping record and gets the pinging
 * user's sender role and any pending assignee invitation. It then has the ping record register the
 * ping and saves it. Last, it adds a public or plain ping entry to the activity stream, depending
 * on the issue's workgroup.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Collaborators.Providers;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssuePings;
using TaskManager.Domain.Users;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.Issues;

namespace TaskManager.Application.IssuesPings;

public class PingIssueCollaborator : Command
{
    public Id<Issue> IssueId { get; set; } = default!;
    public Id<User> PingedUserId { get; set; } = default!;
    public Id<User> PingingUserId { get; set; } = default!;
}

public class PingIssueCollaboratorHandler : IHandleCommand<PingIssueCollaborator>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssuePingsRepository _issuePings;
    private readonly IGenerateIssuePingsId _issuePingsIds;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;

    public PingIssueCollaboratorHandler(
        IIssuesRepository issues, 
        ICollaboratorsRepository collaborators, 
        IIssuePingsRepository issuePings, 
        IGenerateIssuePingsId issuePingsIds, 
        IUserRolesRepository userRoles, 
        IIssueActivityStreamRepository activityStreams,
        IIssueAssigneeInvitationRepository assigneeInvitations)
    {
        _issues = issues;
        _collaborators = collaborators;
        _issuePings = issuePings;
        _issuePingsIds = issuePingsIds;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
        _assigneeInvitations = assigneeInvitations;
    }

    public void Handle(PingIssueCollaborator command)
    {
        var issue = _issues.GetById(command.IssueId);
        // Each lookup is asserted non-null with an InvalidOperation that names the missing id, so
        // the handler stops at the first absent issue or collaborator.
        Assert.ArgumentNotNull<InvalidOperation>(issue, $"Issue with id: {command.IssueId} not exists");
        
        var pingingUser = _collaborators.GetByUserId(command.PingingUserId);
        Assert.ArgumentNotNull<InvalidOperation>(pingingUser, $"Collaborator with userId: {command.PingingUserId} not exists");
        
        var pingedUser = _collaborators.GetByUserId(command.PingedUserId);
        Assert.ArgumentNotNull<InvalidOperation>(pingedUser, $"Collaborator with userId: {command.PingedUserId} not exists");
        
        var issuePingsId = _issuePingsIds.GenerateForIssue(command.IssueId);
        var issuePings = _issuePings.GetById(issuePingsId);

        // The first ping on an issue finds no record and starts a new one bound to the issue id.
        if (issuePings is null)
            issuePings = new IssuePings(issuePingsId, issue.Id);

        var pingSender = _userRoles.GetIssuePingsSender(command.PingingUserId, command.IssueId);

        IssueAssigneeInvitation? assigneeInvitation = null;
        // The invitation is loaded only when the issue has one pending; otherwise null is passed
        // on and no pending assignee is set.
        if (issue.PendingAssigneeInvitationId is { } invitationId)
            assigneeInvitation = _assigneeInvitations.GetById(invitationId);

        // If Ping throws, neither the ping record nor the activity stream is saved.
        issuePings.Ping(new RequestPingIssueCollaborator(issue, assigneeInvitation, pingingUser, pingedUser), pingSender);

        _issuePings.Save(issuePings, command);
        
        var stream = _activityStreams.GetForIssue(command.IssueId);

        // Issues with a workgroup get a public ping entry, all others a plain one.
        if (issue.WorkgroupId.HasValue)
            stream.AddUserPingedPublicly(pingingUser.UserId, pingedUser.UserId);
        else stream.AddUserPinged(pingingUser.UserId, pingedUser.UserId);

        _activityStreams.Save(stream, command);
    }
}

/// <summary>
/// Bundles the loaded issue, the collaborators and the pending assignee into the request shape that
/// the ping record consumes.
/// </summary>
internal class RequestPingIssueCollaborator : IRequestPingIssueCollaborator
{
    public IIssue Issue { get; }
    public IProvideIssuePendingAssignee? IssuePendingAssignee { get; }
    public ICollaborator PingingUser { get; }
    public ICollaborator PingedUser { get; }

    public RequestPingIssueCollaborator(IIssue issue, IIssueAssigneeInvitation? assigneeInvitation, Collaborator pingingUser, Collaborator pingedUser)
    {
        Issue = issue;
        PingingUser = pingingUser;
        PingedUser = pingedUser;
        
        // When the issue has a pending invitation, the caller must pass that same invitation: null
        // fails with ArgumentRequired and a different id fails with InvalidOperation. Without a
        // pending invitation, IssuePendingAssignee stays null.
        if (issue.PendingAssigneeInvitationId.HasValue)
        {
            Assert.ArgumentNotNull<ArgumentRequired>(assigneeInvitation, nameof(assigneeInvitation));
            Assert.True<InvalidOperation>(issue.PendingAssigneeInvitationId == assigneeInvitation!.Id,
                "The assignee invitation does not match the issue's pending assignee invitation");
            IssuePendingAssignee = new IssuePendingAssigneeProvider
            {
                PendingAssigneeId = assigneeInvitation.DesignatedAcceptorUserId
            };
        }
    }

    /// <summary>
    /// A minimal holder that exposes the invitation's designated acceptor as the pending assignee.
    /// </summary>
    private class IssuePendingAssigneeProvider : IProvideIssuePendingAssignee
    {
        public Id<User>? PendingAssigneeId { get; set; }
    }
}
