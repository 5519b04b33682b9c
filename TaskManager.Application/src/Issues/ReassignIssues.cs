/*
 * Moves a set of issues from one user to another on behalf of the current user. The handler first
 * makes sure the target is a collaborator of the current user, creating or restoring it from the
 * command's profile fields. It saves that collaborator, its names registry and, for a virtual user
 * linked to the current user, the user record, each only when changed. It then walks each listed
 * issue that exists, is not deleted or archived, and on which the current user holds a
 * collaborator role. A pending invitation is rewritten to the new user; otherwise a new delegation
 * is made.
 */
namespace TaskManager.Application.Issues;

using EventSourcing.Commands;
using Domain.Collaborators;
using Domain.Issues;
using Domain.Issues.AssigneeInvitations;
using Domain.IssueActivities;
using Domain.Users;
using Domain.Users.Avatars;
using Domain.Workgroups;
using Services = Domain.Issues.Services;
using AssigneeInvitations = Domain.Issues.AssigneeInvitations;
using Exceptions = TaskManager.Common.Exceptions;
using TaskManager.Common;
using IssueListsAssignations;
using Projects;

/// <summary>
/// Carries the target user's profile as well as its id, so the handler can create the collaborator
/// when the current user does not know them yet.
/// </summary>
public class ReassignIssues : Command
{
    /// <summary>
    /// User whose place is taken; compared against the pending invitation's designated acceptor and
    /// passed to ReplaceUser.
    /// </summary>
    public Id<User> FromUser { get; set; }

    public Id<User> ToUserId { get; set; }

    public string ToUserEmail { get; set; }

    public string ToUserAvatarPath { get; set; }

    /// <summary>
    /// Optional: null gives no avatar variant, and any other value is wrapped in an AvatarVariant.
    /// </summary>
    public string ToUserAvatarVariant { get; set; }

    /// <summary>
    /// Name the current user asked for; the original display name below is passed alongside it in
    /// the collaborator creation data.
    /// </summary>
    public string ToUserDisplayName { get; set; }

    public string ToUserOriginalDisplayName { get; set; }

    /// <summary>
    /// Ids that are missing, deleted, archived or without a collaborator role for the current user
    /// are skipped without error.
    /// </summary>
    public IEnumerable<Id<Issue>> IssuesIds { get; set; }
}

public class ReassignIssuesHandler : IHandleCommand<ReassignIssues>
{
    private readonly Collaborators.ICollaboratorsRepository _collaborators;
    private readonly IIssuesRepository _issues;
    private readonly IssueCollaboratorsService _issueCollaborators;
    private readonly Collaborators.ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
    /// <summary>
    /// Identifies the current user; the editor, the names registry and the issue roles are all
    /// looked up by its UserId.
    /// </summary>
    private readonly UserProfile _userScope;
    private readonly IIssueAssigneeInvitationRepository _assigneeInvitations;
    private readonly IUserRolesRepository _userRoles;
    private readonly AssigneeInvitations.IGenerateIssueAssigneeInvitationId _issueAssigneeInvitationIdGenerator;
    private readonly IssueActivities.IIssueActivityStreamRepository _activityStreams;
    private readonly Workgroups.IWorkgroupsRepository _workgroups;
    private readonly Services.IDelegateIssueService _delegateIssueService;
    private readonly Projects.ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignations.IssueListsAssignationService _issueListsAssignation;
    private readonly Users.IUsersRepository _users;
    private readonly VirtualUsersService _virtualUsers;

    public ReassignIssuesHandler(
        Collaborators.ICollaboratorsRepository collaborators,
        IIssuesRepository issues,
        IssueCollaboratorsService issueCollaborators,
        Collaborators.ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
        UserProfile userScope,
        IIssueAssigneeInvitationRepository assigneeInvitations,
        IUserRolesRepository userRoles,
        AssigneeInvitations.IGenerateIssueAssigneeInvitationId issueAssigneeInvitationIdGenerator,
        IssueActivities.IIssueActivityStreamRepository activityStreams,
        Workgroups.IWorkgroupsRepository workgroups,
        Services.IDelegateIssueService delegateIssueService,
        Projects.ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignations.IssueListsAssignationService issueListsAssignation,
        Users.IUsersRepository users,
        VirtualUsersService virtualUsers)
    {
        _collaborators = collaborators;
        _issues = issues;
        _issueCollaborators = issueCollaborators;
        _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
        _userScope = userScope;
        _assigneeInvitations = assigneeInvitations;
        _userRoles = userRoles;
        _issueAssigneeInvitationIdGenerator = issueAssigneeInvitationIdGenerator;
        _activityStreams = activityStreams;
        _workgroups = workgroups;
        _delegateIssueService = delegateIssueService;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignation = issueListsAssignation;
        _users = users;
        _virtualUsers = virtualUsers;
    }

    public void Handle(ReassignIssues command)
    {
        // An unspecified target fails before anything is loaded or saved.
        if (Id.IsUnspecified(command.ToUserId))
        {
            throw new Exceptions.ArgumentRequired(nameof(command.ToUserId));
        }

        var editor = this._collaborators.GetByUserId(this._userScope.UserId);
        var collaborator = this._collaborators.GetByUserId(command.ToUserId);

        // Only the editor must exist here; the target collaborator may still be null and is
        // created below.
        Assert.ArgumentNotNull(editor, nameof(editor));

        var namesRegistry = this._collaboratorsNamesRegistries.GetForUser(this._userScope.UserId);

        var avatarVariant = command.ToUserAvatarVariant != null ?
            new AvatarVariant(command.ToUserAvatarVariant) : null;

        // Returns the collaborator to use, built from the given one or from the command data. The
        // names registry is passed in and may record changes, which is why it is saved below.
        collaborator = _issueCollaborators.CreateOrRestoreCollaborator(
            this._userScope.UserId,
            collaborator,
            new IssueCollaboratorsService.CollaboratorCreationData
            {
                UserId = command.ToUserId,
                OriginalDisplayName = command.ToUserOriginalDisplayName,
                RequestedDisplayName = command.ToUserDisplayName,
                Email = command.ToUserEmail,
                AvatarPath = command.ToUserAvatarPath,
                AvatarVariant = avatarVariant
            },
            namesRegistry);

        // A virtual user linked to the current user also needs a user record, which is loaded or
        // created and saved only when it changed.
        if (collaborator.IsVirtualUser && collaborator.IsLinkedUserOwnedBy(this._userScope.UserId))
        {
            var virtualUser = this._virtualUsers.GetOrCreate(
                command.ToUserId,
                command.ToUserDisplayName,
                command.ToUserEmail,
                avatarVariant);

            if (virtualUser.MutatingEvents.Any())
            {
                this._users.Save(virtualUser, command);
            }
        }

        // Aggregates are saved only when they recorded events, so reassigning to an existing,
        // unchanged collaborator writes nothing here.
        if (collaborator != null && collaborator.MutatingEvents.Any())
        {
            _collaborators.Save(collaborator, command);
        }

        if (namesRegistry.MutatingEvents.Any())
        {
            _collaboratorsNamesRegistries.Save(namesRegistry, command);
        }

        foreach (var issueId in command.IssuesIds)
        {
            var issue = this._issues.GetById(issueId);

            if (issue != null && !issue.IsDeleted && issue.State != IssueState.Archived)
            {
                // The current user's role on the issue; without one the issue is skipped.
                var issueUser = this._userRoles.GetIssueCollaborator(this._userScope.UserId, issueId);
                if (issueUser != null)
                {
                    var issueStream = _activityStreams.GetForIssue(issueId);
                    IssueAssigneeInvitation invitation;

                    // A pending invitation is rewritten instead of replaced, and the stream
                    // records both the cancellation for the old user and the delegation to the new
                    // one.
                    if (issue.PendingAssigneeInvitationId != null)
                    {
                        invitation = this._assigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value);

                        // Compared before ReplaceUser changes the acceptor, so the cancellation is
                        // logged only when the old user was the one designated.
                        if (invitation.DesignatedAcceptorUserId == command.FromUser)
                        {
                            issueStream.AddAssigneeInvitationCancelled(issueUser.UserId, invitation.DesignatedAcceptorUserId);
                        }


                        invitation.ReplaceUser(command.FromUser, collaborator!.UserId);

                        // Checked after ReplaceUser, so the delegation entry appears only when the
                        // new user now holds the acceptor role.
                        if (invitation.DesignatedAcceptorUserId == collaborator.UserId)
                        {
                            issueStream.AddIssueDelegated(issueUser.UserId, editor.UserId, collaborator.UserId);
                        }

                        // Virtual users cannot respond themselves, so the invitation is accepted
                        // on their behalf when allowed; a real user accepts it themselves.
                        if (collaborator.IsVirtualUser && invitation.CanBeAcceptedBy(collaborator.UserId))
                        {
                            invitation.Accept(collaborator);
                            issue.AcceptAssignee(issueUser.UserId, invitation);
                            issueStream.AddAcceptedByAssignee(issueUser.UserId, invitation.AcceptedUserId.Value, issue.RequesterId);
                        }

                        this._assigneeInvitations.Save(invitation, command);
                    }
                    else
                    {
                        // Without a pending invitation, a new one is made through the delegation
                        // service, using a freshly generated id and the issue's workgroup when it
                        // has one.
                        var workgroup = issue.WorkgroupId != null ? _workgroups.GetById(issue.WorkgroupId.Value) : null;
                        var invitationId = this._issueAssigneeInvitationIdGenerator.GenerateNext();
                        invitation = _delegateIssueService.Delegate(
                            issueUser,
                            issue,
                            workgroup,
                            issueStream,
                            invitationId,
                            collaborator);

                        // The delegation can come back already accepted. In that case the issue
                        // records the assignee at once, and when the current user is the new
                        // assignee the lists assignation is told that the issue was accepted.
                        if (invitation.IsAccepted)
                        {
                            issue.AcceptAssignee(invitation.AcceptedUserId!.Value, invitation);

                            if (_userScope.UserId == collaborator.UserId)
                            {
                                _issueListsAssignation.IssueAccepted(editor.UserId, issue, ApplicationTime.UtcNow, command);
                            }
                        }

                        this._assigneeInvitations.Save(invitation, command);
                    }

                    // Issue and stream are saved per issue after the invitation, and
                    // synchronization receives only the invitation's recorded events.
                    this._issues.Save(issue, command);
                    this._activityStreams.Save(issueStream, command);

                    _projectIssueDataService.Synchronize(issue, invitation.MutatingEvents, command);
                }
            }
        }
    }
}
