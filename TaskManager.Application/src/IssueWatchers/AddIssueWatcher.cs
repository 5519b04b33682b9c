/*
 * Adds a user as a watcher of an issue, creating or restoring the matching collaborator record
 * along the way. The handler loads the issue, resolves the editor's watchers-manager role, obtains
 * the collaborator, and then asks the issue to add it. The issue, collaborator, virtual user and
 * names registry are each saved only when they recorded mutating events. Project issue data is
 * synchronized with the issue at the end.
 */
using System.ComponentModel.DataAnnotations;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.Application.Projects;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueWatchers;

public class AddIssueWatcher : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorUserId { get; set; }

    /// <summary>
    /// The handler needs this value: it dereferences it with the null-forgiving operator, so a
    /// command without it throws a NullReferenceException.
    /// </summary>
    public WatcherData? Watcher { get; set; }

    public AddIssueWatcher()
    {
    }

    public class WatcherData
    {
        public Id<User> UserId { get; set; }
        public string? Email { get; set; }
        public string? DisplayName { get; set; }
        public string? OriginalDisplayName { get; set; }
        public string? AvatarPath { get; set; }
        public string? AvatarVariant { get; set; }
    }
}

public class AddIssueWatcherHandler : IHandleCommand<AddIssueWatcher>
{
    /// <summary>
    /// Profile of the current user; its UserId selects whose collaborator names registry is loaded.
    /// </summary>
    private readonly UserProfile _userScope;
    private readonly IIssuesRepository _issues;
    private readonly IUserRolesRepository _roles;
    private readonly IssueCollaboratorsService _issueCollaborators;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
    private readonly IUsersRepository _users;
    private readonly VirtualUsersService _virtualUsers;

    public AddIssueWatcherHandler(
        IIssuesRepository issues, 
        IUserRolesRepository roles,
        ICollaboratorsRepository collaborators,
        ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
        UserProfile userScope, 
        IssueCollaboratorsService issueCollaborators,         
        ISynchronizeProjectIssueData projectIssueDataService,
        IUsersRepository users,
        VirtualUsersService virtualUsers)
    {
        this._issues = issues;
        this._roles = roles;
        this._collaborators = collaborators;
        this._collaboratorsNamesRegistries = collaboratorsNamesRegistries;
        this._userScope = userScope;
        this._issueCollaborators = issueCollaborators;
        this._projectIssueDataService = projectIssueDataService;
        this._users = users;                
        this._virtualUsers = virtualUsers;
    }

    public void Handle(AddIssueWatcher command)
    {
        var issue = this._issues.GetById(command.IssueId);

        // The role is resolved before the collaborator is obtained, so a failing role lookup stops
        // the command before any collaborator, user or registry is saved.
        var manager = this._roles.GetIssueWatchersManager(command.EditorUserId, command.IssueId);

        var watcher = this.GetOrCreateCollaborator(command);

        issue.AddWatcher(manager, watcher);

        // The issue is saved only when AddWatcher recorded events, but the synchronization below
        // runs in either case.
        if (issue.MutatingEvents.Any()) this._issues.Save(issue, command);        

        this._projectIssueDataService.Synchronize(issue, command);
    }

    /// <summary>
    /// Looks up the collaborator by the watcher's user id, which may return null. The issue
    /// collaborators service then creates or restores the collaborator using the current user's
    /// names registry, and the method persists whatever changed.
    /// </summary>
    private Domain.Collaborators.Collaborator? GetOrCreateCollaborator(AddIssueWatcher command)
    {
        var creationData = command.Watcher!;

        Domain.Collaborators.Collaborator? collaborator = this._collaborators.GetByUserId(creationData.UserId);

        var namesRegistry = this._collaboratorsNamesRegistries.GetForUser(this._userScope.UserId);

        collaborator = this._issueCollaborators.CreateOrRestoreCollaborator(command.EditorUserId, collaborator, new IssueCollaboratorsService.CollaboratorCreationData
        {            
            UserId = creationData.UserId,
            OriginalDisplayName = creationData.OriginalDisplayName,
            RequestedDisplayName = creationData.DisplayName,
            Email = creationData.Email,
            AvatarPath = creationData.AvatarPath,
            AvatarVariant = creationData.AvatarVariant != null ? new Domain.Users.Avatars.AvatarVariant(creationData.AvatarVariant) : null
        }, namesRegistry);

        // A virtual user owned by the editor also gets its user record created or updated from the
        // same display name, email and avatar variant.
        if (collaborator.IsVirtualUser && collaborator.IsLinkedUserOwnedBy(command.EditorUserId))
        {
            var virtualUser = this._virtualUsers.GetOrCreate(creationData.UserId, creationData.DisplayName, creationData.Email, creationData.AvatarVariant != null ? new Domain.Users.Avatars.AvatarVariant(creationData.AvatarVariant) : null);

            if (virtualUser.MutatingEvents.Any()) this._users.Save(virtualUser, command);
        }

        // Saves run in this order: virtual user, collaborator, names registry. Each one is skipped
        // when it recorded no events.
        if (collaborator != null && collaborator.MutatingEvents.Any()) this._collaborators.Save(collaborator, command);

        if (namesRegistry.MutatingEvents.Any()) this._collaboratorsNamesRegistries.Save(namesRegistry, command);
        
        return collaborator;
    }    
}
