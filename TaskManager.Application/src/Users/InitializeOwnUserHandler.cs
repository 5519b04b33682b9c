/*
 * Sets up a user's own account on first use by creating a real user, a collaborator entry in that
 * user's own names registry, and a default issues-management mode. If the user already exists,
 * nothing happens, so repeating the command is harmless. The language default, time zone and
 * verification are applied to the user before the collaborator is built, because the collaborator
 * copies the user's email, verified flag and avatar. All four objects are saved at the end, each
 * with the command.
 */
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssuesManagementModes;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class InitializeOwnUserHandler : IHandleCommand<InitializeOwnUser>
{
    readonly IUsersRepository _users;
    readonly ICollaboratorsRepository _collaborators;
    readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
    readonly IGenerateCollaboratorId _collaboratorsIds;
    readonly IBuildCollaboratorAlias _aliasBuilder;
    readonly IIssuesManagementModesRepository _managementModes;
    readonly IGenerateIssuesManagementModeId _managementModesIds;
    readonly IBuildShortName _shortNameBuilder;
    readonly ISelectAvatarVariant _avatarVariantSelector;
    readonly ILogger _logger;

    public InitializeOwnUserHandler(
        IUsersRepository users,
        ICollaboratorsRepository collaborators,
        ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
        IBuildShortName shortNameBuilder,
        ISelectAvatarVariant avatarVariantSelector,
        IGenerateCollaboratorId collaboratorsIds,
        IBuildCollaboratorAlias aliasBuilder,
        IIssuesManagementModesRepository managementModes,
        IGenerateIssuesManagementModeId managementModesIds,
        ILoggerFactory loggerFactory)
    {
        _users = users;
        _collaborators = collaborators;
        _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
        _shortNameBuilder = shortNameBuilder;
        _avatarVariantSelector = avatarVariantSelector;
        _collaboratorsIds = collaboratorsIds;
        _aliasBuilder = aliasBuilder;
        _managementModes = managementModes;
        _managementModesIds = managementModesIds;
        _logger = loggerFactory.CreateLogger("InitializeOwnUserHandler");
    }

    public void Handle(InitializeOwnUser command)
    {
        string name = command.DisplayName;
        Id<Domain.Users.User> userId = command.UserId;
        string email = command.Email;
        string language = command.KnownLanguage;
        long accountId = command.AccountId;

        Domain.Users.User user = _users.GetById(userId);
        // An existing user means initialization already ran; returning here also skips the
        // collaborator and the mode, so none of them is duplicated.
        if (user != null) return;

        var namesRegistry = _collaboratorsNamesRegistries.GetForUser(userId);
        string shortName = _shortNameBuilder.Build(name);
        AvatarVariant avatarVariant = _avatarVariantSelector.Select(userId, forVirtualUser: false);
        // Only a null language falls back to the default; an empty string is kept as given.
        language ??= UserKnownLanguage.DefaultLanguage;

        user = Domain.Users.User.CreateReal(userId, shortName, name, email, accountId, avatarVariant, language);

        // A blank time zone becomes UTC. A supplied zone that SetTimeZone rejects by throwing is
        // only logged, so the user keeps whatever zone CreateReal gave it and initialization still
        // completes.
        if (!string.IsNullOrWhiteSpace(command.TimeZone))
        {
            try
            {
                user.SetTimeZone(command.TimeZone);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to set time zone for user {UserId}", userId);
            }
        }
        else
        {
            user.SetTimeZone("UTC");
        }

        if (command.HasEmailConfirmed is true)
        {
            user.SetVerified();
        }

        ICollaboratorDisplayName displayName = namesRegistry.CreateCollaboratorDisplayName(user.Id, user.DisplayName, _aliasBuilder, _shortNameBuilder);
        // The collaborator id is generated from the user id, and the user is recorded as its own
        // editor; unlike the virtual-user path, no creator is set.
        Collaborator collaborator = CollaboratorBuilder.WithId(_collaboratorsIds.GenerateFor(userId))
            .ForUser(userId)
            .WithEmail(user.EmailAddress)
            .AsVerified(user.IsVerified)
            .WithAvatar(user.AvatarPath, user.AvatarVariant)
            .WithDisplayName(name, displayName)
            .WithEditor(userId)
            .Build();

        // The mode id comes from a generator given the user id, and the new default mode belongs
        // to that user.
        IssuesManagementMode mode = IssuesManagementMode.CreateDefault(_managementModesIds.GenerateForUser(user.Id), user.Id);

        // An exception before this point persists nothing; the saves run in the order user,
        // collaborator, registry, mode.
        _users.Save(user, command);
        _collaborators.Save(collaborator, command);
        _collaboratorsNamesRegistries.Save(namesRegistry, command);
        _managementModes.Save(mode, command);
    }
}
