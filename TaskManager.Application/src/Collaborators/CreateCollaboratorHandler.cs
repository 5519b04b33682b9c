/*
 * Creates or restores the collaborator record for a user within the scoped user's collection. If
 * an active collaborator already exists, the command does nothing. A removed one is restored with
 * a newly built display name. Otherwise a new collaborator is built with an id, an avatar variant
 * and a registry-derived display name. The names registry is saved before the collaborator, on
 * both the create and restore paths.
 */
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class CreateCollaboratorHandler : IHandleCommand<CreateCollaborator>
    {
        private readonly ICollaboratorsRepository _collaborators;
        private readonly IGenerateCollaboratorId _collaboratorIdGenerator;
        private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
        private readonly UserProfile _userScope;
        private readonly IBuildCollaboratorAlias _aliasBuilder;
        private readonly IBuildShortName _shortNameBuilder;
        private readonly ISelectAvatarVariant _avatarVariantSelector;

        public CreateCollaboratorHandler(
            ICollaboratorsRepository collaborators, 
            IGenerateCollaboratorId collaboratorIdGenerator,
            ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
            UserProfile userScope,
            IBuildCollaboratorAlias aliasBuilder,
            IBuildShortName shortNameBuilder, 
            ISelectAvatarVariant avatarVariantSelector)
        {
            _collaborators = collaborators;
            _collaboratorIdGenerator = collaboratorIdGenerator;
            _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
            _userScope = userScope;
            _aliasBuilder = aliasBuilder;
            _shortNameBuilder = shortNameBuilder;
            _avatarVariantSelector = avatarVariantSelector;
        }

        public void Handle(CreateCollaborator command)
        {
            // Looked up by user id, so repeating the command for an active collaborator changes
            // nothing.
            var existing = _collaborators.GetByUserId(command.UserId);
            if (existing != null && !existing.IsRemoved)
            {
                return;
            }
            // Loaded before branching because both the create and restore paths derive the display
            // name through it.
            var registry = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId);
            if (existing == null)
            {
                var collaboratorId = CreateCollaboratorIfNotProvided(command);

                // A variant string from the command wins; with no variant but an AvatarPath given,
                // the variant stays null.
                var avatarVariant = command.AvatarVariant != null ? new AvatarVariant(command.AvatarVariant) : null;
                if (avatarVariant == null && command.AvatarPath == null)
                {
                    // Do not change avatar if AvatarPath is specified (because of data-consistency-constraint imposed by AvatarVariant value-object).
                    avatarVariant = _avatarVariantSelector.Select(command.UserId, false);
                }
                // Derived by the registry from the requested name using the alias and short-name
                // builders; the registry is saved further down so the result is kept.
                var displayName = registry.CreateCollaboratorDisplayName(command.UserId, command.DisplayName, _aliasBuilder, _shortNameBuilder);
                // The scoped user becomes both creator and editor, and the command's original
                // display name is stored alongside the derived one.
                existing = CollaboratorBuilder
                    .WithId(collaboratorId)
                    .ForUser(command.UserId)
                    .WithDisplayName(command.OriginalDisplayName, displayName)
                    .WithEmail(command.Email)
                    .WithAvatar(command.AvatarPath, avatarVariant)
                    .WithEditor(_userScope.UserId)
                    .WithCreator(_userScope.UserId)
                    .Build();
            } else
            {
                var displayName = registry.CreateCollaboratorDisplayName(command.UserId, command.DisplayName, _aliasBuilder, _shortNameBuilder);
                existing.Restore(displayName);
            }
            // The registry is saved first, then the collaborator, both against the same command.
            _collaboratorsNamesRegistries.Save(registry, command);
            _collaborators.Save(existing, command);
        }
        
        private Id<Collaborator> CreateCollaboratorIfNotProvided(CreateCollaborator command)
        {
            // An id that Id.IsSpecified judges unspecified is replaced by one generated from the
            // user id.
            if (!Id.IsSpecified(command.CollaboratorId))
            {
                return _collaboratorIdGenerator.GenerateFor(command.UserId);
            }
            else
            {
                return command.CollaboratorId;
            }
        }
    }
}
