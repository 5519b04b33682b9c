/*
 * Asks a helper to assist on an issue. Two command versions reach one handler. Each version
 * resolves the helper's user id, falling back to the issue's requester, decides whether the helper
 * is virtual, and gets or creates the helper's collaborator before a shared routine does the work.
 * That routine withdraws a pending review, replaces a request made to a different helper, adds the
 * helper as a watcher, records the request and its activity, and may move the lifecycle toward
 * Soon. It then saves only the aggregates that changed and updates project data and list
 * assignments.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.Issues;
using TaskManager.Application.Projects;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueHelpRequests;

public class RequestHelp : Command, IRequestHelpCommand
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public HelperData Helper { get; set; }
    /// <summary>
    /// The explicit interface property exposes the typed helper data as IHelperData, so the shared
    /// routines work with either command version.
    /// </summary>
    IHelperData IRequestHelpCommand.Helper => Helper;

    [Obsolete]
    public RequestHelp()
    {
    }

    /// <summary>
    /// Helper details used to create or restore the collaborator and, for a virtual user linked to
    /// the editor, to update that user; a non-null AvatarVariant string is wrapped into an
    /// AvatarVariant.
    /// </summary>
    public class HelperData : IHelperData
    {
        public Id<User> UserId { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string OriginalDisplayName { get; set; }
        public string AvatarPath { get; set; }
        public string AvatarVariant { get; set; }
    }
}

public class RequestHelpHandler : IHandleCommand<RequestHelp>, IHandleCommand<RequestHelpV2>
{
    public RequestHelpHandler(
        IIssuesRepository issues,
        ICollaboratorsRepository collaborators,
        IIssueHelpRequestsRepository helpRequests,
        IUserRolesRepository userRoles,
        IIssueLifecyclesRepository issueLifecycles,
        IProvideIssueLifecycle issueLifecycleProvider,
        IIssueActivityStreamRepository activityStreams,
        IHandleUserLocalTime userTimeService,
        ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
        IssueCollaboratorsService issueCollaborators,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService,
        IUsersRepository users,
        VirtualUsersService virtualUsers)
    {
        _issues = issues;
        _collaborators = collaborators;
        _helpRequests = helpRequests;
        _userRoles = userRoles;
        _issueLifecycles = issueLifecycles;
        _issueLifecycleProvider = issueLifecycleProvider;
        _activityStreams = activityStreams;
        _userTimeService = userTimeService;
        _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
        _issueCollaborators = issueCollaborators;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
        _users = users;
        _virtualUsers = virtualUsers;
    }

    public void Handle(RequestHelp command)
    {
        var issue = _issues.GetById(command.IssueId);
        // With no Helper, the helper is the issue's requester. For example, a command without
        // Helper on an issue requested by user A asks A for help. A must then already have a
        // collaborator, because GetOrCreateCollaborator throws when both the collaborator and the
        // data are missing.
        var helperUserId = command.Helper?.UserId ?? issue.RequesterId;
        // The first version carries no virtual flag, so the issue collaborators service decides
        // from the user id alone.
        var isVirtual = _issueCollaborators.DetermineIsVirtual(helperUserId);
        Collaborator collaborator = GetOrCreateCollaborator(command, command.EditorId, command.Helper, helperUserId, isVirtual);

        HandleInternal(command, issue, helperUserId, collaborator);
    }

    public void Handle(RequestHelpV2 command)
    {
        var issue = _issues.GetById(command.IssueId);
        var helperUserId = command.Helper?.UserId ?? issue.RequesterId;
        // The second version reads the flag from the command and treats missing helper data as not
        // virtual; it does not consult the collaborators service.
        var isVirtual = command.Helper?.IsVirtual ?? false;
        Collaborator collaborator = GetOrCreateCollaborator(command, command.EditorId, command.Helper, helperUserId, isVirtual);

        HandleInternal(command, issue, helperUserId, collaborator);
    }

    /// <summary>
    /// Loads the help requests, the activity stream and the editor's role on the issue up front,
    /// then applies each step to these objects before the saves at the end.
    /// </summary>
    private void HandleInternal(IRequestHelpCommand command, Issue issue, Id<User> helperUserId, Collaborator collaborator)
    {
        var helpRequests = _helpRequests.GetForIssue(command.IssueId);

        var issueActivities = _activityStreams.GetForIssue(command.IssueId);

        var role = _userRoles.GetIssueAssignee(command.EditorId, command.IssueId);

        // A pending review request is withdrawn with the editor's role, and the withdrawal is
        // logged in the activity stream.
        if (issue.State == IssueState.ReviewRequested)
        {
            issue.WithdrawReview(role);
            issueActivities.AddReviewWithdrawn(command.EditorId);
        }

        if (helpRequests.HelpRequested)
        {
            // Asking again for the helper already on the request returns here and skips every
            // later step, including all saves.
            if (helpRequests.HelperUserId == helperUserId)
                return;

            // A request open for a different helper is cancelled before the new one is made.
            helpRequests.CancelHelpRequest(role);
        }

        // Requesters are not added as watchers of their own issue; any other helper is added,
        // using the collaborator looked up by user id.
        if (issue.RequesterId != helperUserId)
        {
            var userCollaborator = _collaborators.GetByUserId(helperUserId);
            issue.AddWatcher(role, userCollaborator);
        }

        helpRequests.RequestHelp(issue, command.EditorId, collaborator);
        // The activity entry and the help-requests save happen only when RequestHelp produced
        // events.
        if (helpRequests.MutatingEvents.Any())
        {
            issueActivities.AddHelpRequested(command.EditorId, issue.AssigneeId, issue.RequesterId);

            _helpRequests.Save(helpRequests, command);
        }

        var lifecycle = _issueLifecycleProvider.ProvideFor(command.EditorId, command.IssueId, issue);

        // Unless the issue is already in WorkNext, the lifecycle is moved toward Soon using the
        // editor's local time and the current UTC time, and it is saved only if the stage actually
        // changed.
        if (lifecycle.Stage != IssueLifecycleStage.WorkNext)
        {
            var lifecycleStageChanged = lifecycle
                .MoveToSoon(_userTimeService, command.EditorId, command.IssueId, issue, ApplicationTime.UtcNow);

            if (lifecycleStageChanged.StageChanged)
                _issueLifecycles.Save(lifecycle, command);
        }

        // The issue is saved only if an earlier step, such as the review withdrawal or the added
        // watcher, produced events; the activity stream is saved unconditionally.
        if (issue.MutatingEvents.Any())
            _issues.Save(issue, command);

        _activityStreams.Save(issueActivities, command);

        // Project sync and list assignation run after the saves and receive the lifecycle stage as
        // it stands after any move.
        _projectIssueDataService.Synchronize(issue, command);

        _issueListsAssignationService.HelpRequested(
            command.EditorId,
            issue,
            lifecycle.Stage,
            ApplicationTime.UtcNow,
            command);
    }

    /// <summary>
    /// Finds the helper's collaborator and builds or restores it through the issue collaborators
    /// service, using the editor's names registry. Data is needed only when no collaborator exists
    /// yet. Saves are made only for objects that recorded events.
    /// </summary>
    private Collaborator GetOrCreateCollaborator(ICommand command, Id<User> scopeUserId, IHelperData data, Id<User> helperUserId, bool isVirtual)
    {
        var helperCollaborator = _collaborators.GetByUserId(helperUserId);
        var collaboratorsNamesRegistry = _collaboratorsNamesRegistries.GetForUser(scopeUserId);

        if (helperCollaborator == null && data == null)
            throw new InvalidOperation("Cannot create collaborator without data.");

        // The data fields are read when present; when an existing collaborator was found, data
        // may be null and its fields are passed as null.
        helperCollaborator = _issueCollaborators.CreateOrRestoreCollaborator(
            scopeUserId,
            helperCollaborator,
            new IssueCollaboratorsService.CollaboratorCreationData(
                helperUserId,
                data?.OriginalDisplayName,
                data?.DisplayName,
                data?.Email,
                data?.AvatarPath,
                data?.AvatarVariant != null ? new AvatarVariant(data.AvatarVariant) : null,
                isVirtual),
            collaboratorsNamesRegistry);

        // For a virtual helper whose linked user is owned by the editor, the linked user is
        // fetched or created with the command's display name, email and avatar, and saved if that
        // changed it; this branch needs data.
        if (data != null && helperCollaborator.IsVirtualUser && helperCollaborator.IsLinkedUserOwnedBy(scopeUserId))
        {
            var linkedUser = _virtualUsers
                .GetOrCreate(helperUserId,
                    data.DisplayName,
                    data.Email,
                    data.AvatarVariant != null ? new AvatarVariant(data.AvatarVariant) : null);
            if (linkedUser.MutatingEvents.Any())
                _users.Save(linkedUser, command);
        }

        if (helperCollaborator?.MutatingEvents.Any() == true)
            _collaborators.Save(helperCollaborator, command);

        // The editor's names registry may change while the collaborator is created or restored, so
        // it is saved separately when it recorded events.
        if (collaboratorsNamesRegistry.MutatingEvents.Any())
            _collaboratorsNamesRegistries.Save(collaboratorsNamesRegistry, command);

        return helperCollaborator;
    }

    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueHelpRequestsRepository _helpRequests;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueLifecyclesRepository _issueLifecycles;
    private readonly IProvideIssueLifecycle _issueLifecycleProvider;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IssueCollaboratorsService _issueCollaborators;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
    private readonly IssueListsAssignationService _issueListsAssignationService;
    private readonly IUsersRepository _users;
    private readonly VirtualUsersService _virtualUsers;
}

/// <summary>
/// Second version of the request: the same fields, plus an IsVirtual flag in the helper data that
/// the handler reads directly.
/// </summary>
public class RequestHelpV2 : Command, IRequestHelpCommand
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public HelperDataV2 Helper { get; set; }
    IHelperData IRequestHelpCommand.Helper => Helper;

    public class HelperDataV2 : IHelperData
    {
        public Id<User> UserId { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string OriginalDisplayName { get; set; }
        public string AvatarPath { get; set; }
        public string AvatarVariant { get; set; }
        public bool IsVirtual { get; set; }
    }
}
