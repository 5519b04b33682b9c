/*
 * Builds or revives the collaborator record for a user taking part in an issue.
 * CreateOrRestoreCollaborator receives the existing collaborator, if any. With none, it loads the
 * user, derives a display name through the names registry and the alias and short-name builders,
 * picks an avatar variant when no avatar was supplied, and assembles a new collaborator. A removed
 * collaborator is restored under a freshly derived display name, and any other is returned
 * unchanged. DetermineIsVirtual treats a user id with no user record as virtual.
 */
using JetBrains.Annotations;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;

namespace TaskManager.Application.Issues;

public class IssueCollaboratorsService
{
    private readonly IUsersRepository _users;
    private readonly ISelectAvatarVariant _avatarVariantSelector;
    private readonly IBuildCollaboratorAlias _aliasBuilder;
    private readonly IBuildShortName _shortNameBuilder;
    private readonly IGenerateCollaboratorId _collaboratorsIds;

    public IssueCollaboratorsService(IUsersRepository users,
        IBuildCollaboratorAlias aliasBuilder,
        IBuildShortName shortNameBuilder,
        IGenerateCollaboratorId collaboratorsIds,
        ISelectAvatarVariant avatarVariantSelector)
    {
        _users = users;
        _aliasBuilder = aliasBuilder;
        _shortNameBuilder = shortNameBuilder;
        _collaboratorsIds = collaboratorsIds;
        _avatarVariantSelector = avatarVariantSelector;
    }

    /// <summary>
    /// The result may be a new object rather than the one passed in, so callers must keep and store
    /// the returned value.
    /// </summary>
    [MustUseReturnValue]
    public Collaborator CreateOrRestoreCollaborator(Id<User> editorUserId, Collaborator collaborator, CollaboratorCreationData collaboratorCreationData, CollaboratorsNamesRegistry namesRegistry)
    {
        var result = collaborator;
        var userId = collaboratorCreationData.UserId;
        if (result == null)
        {
            var user = _users.GetById(userId);
            // Derived through the registry rather than taken as requested, so the stored name may
            // differ from RequestedDisplayName.
            var displayName = namesRegistry.CreateCollaboratorDisplayName(userId, collaboratorCreationData.RequestedDisplayName, _aliasBuilder,
                _shortNameBuilder);
            var avatarVariant = collaboratorCreationData.AvatarVariant;
            // A variant is chosen automatically only when neither a variant nor an avatar path was
            // supplied; a supplied path with no variant keeps the variant null.
            if (avatarVariant == null && collaboratorCreationData.AvatarPath == null)
            {
                avatarVariant = _avatarVariantSelector.Select(userId, collaboratorCreationData.IsVirtual);
            }
            result = CollaboratorBuilder
                .WithId(_collaboratorsIds.GenerateFor(userId))
                .ForUser(userId)
                .WithEmail(collaboratorCreationData.Email)
                .WithDisplayName(collaboratorCreationData.OriginalDisplayName, displayName)
                .WithAvatar(collaboratorCreationData.AvatarPath, avatarVariant)
                .AsVerified(user?.IsVerified ?? true)
                .AsVirtual(collaboratorCreationData.IsVirtual)
                .WithEditor(editorUserId)
                .Build();
        }
        else if (result.IsRemoved)
        {
            var displayName = namesRegistry.CreateCollaboratorDisplayName(result.UserId, collaboratorCreationData.RequestedDisplayName, _aliasBuilder,
                _shortNameBuilder);
            result.Restore(displayName);
        }

        return result;
    }

    public bool DetermineIsVirtual(Id<User> userId)
    {
        var user = _users.GetById(userId);
        return user == null;
    }

    /// <summary>
    /// Input bundle for CreateOrRestoreCollaborator; when a removed collaborator is restored, only
    /// RequestedDisplayName is read from it.
    /// </summary>
    public struct CollaboratorCreationData
    {
        public CollaboratorCreationData(Id<User> userId, string originalDisplayName, string requestedDisplayName, string email, string avatarPath, AvatarVariant avatarVariant, bool isVirtual)
        {
            UserId = userId;
            OriginalDisplayName = originalDisplayName;
            RequestedDisplayName = requestedDisplayName;
            Email = email;
            AvatarPath = avatarPath;
            AvatarVariant = avatarVariant;
            IsVirtual = isVirtual;
        }

        public Id<User> UserId { get; init; }
        public string OriginalDisplayName { get; init; }
        public string RequestedDisplayName { get; init; }
        public string Email { get; init; }
        public string AvatarPath { get; init; }
        public AvatarVariant AvatarVariant { get; init; }
        public bool IsVirtual { get; init; }
    }
}
