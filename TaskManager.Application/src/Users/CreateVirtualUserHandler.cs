/*
 * Creates a virtual user and its collaborator record on behalf of the current profile user. It
 * first derives a short name and an avatar variant. It then reuses a user already stored under the
 * command's id, or builds a new virtual one. A collaborator id that is already in use is refused.
 * Otherwise the profile user's names registry supplies a display name, the collaborator is built
 * from the user's details, and the registry, the user and the collaborator are saved in that
 * order, each with the command.
 */
using JetBrains.Annotations;
using TaskManager.Application.Collaborators;
using TaskManager.Common.Exceptions;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

[UsedImplicitly]
public class CreateVirtualUserHandler : IHandleCommand<CreateVirtualUser>
{
	readonly IUsersRepository _users;
	readonly IBuildShortName _shortNameBuilder;
	readonly ICollaboratorsRepository _collaborators;
	readonly IBuildCollaboratorAlias _aliasBuilder;
	readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
	readonly UserProfile _userScope;
	readonly ISelectAvatarVariant _avatarVariantSelector;

	public CreateVirtualUserHandler(
		IUsersRepository users,
		IBuildShortName shortNameBuilder,
		ICollaboratorsRepository collaborators,
		ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
		UserProfile userScope,
		ISelectAvatarVariant avatarVariantSelector,
		IBuildCollaboratorAlias aliasBuilder
	)
	{
		_users = users;
		_shortNameBuilder = shortNameBuilder;
		_collaborators = collaborators;
		_collaboratorsNamesRegistries = collaboratorsNamesRegistries;
		_userScope = userScope;
		_avatarVariantSelector = avatarVariantSelector;
		_aliasBuilder = aliasBuilder;
	}

	public void Handle(CreateVirtualUser command)
	{
		string shortName = _shortNameBuilder.Build(command.DisplayName);
		// An explicit variant name wins; otherwise the selector picks a variant from the new
		// user's id, marked as being for a virtual user.
		AvatarVariant avatarVariant = command.AvatarVariant != null ? new AvatarVariant(command.AvatarVariant) : _avatarVariantSelector.Select(command.Id, forVirtualUser: true);

		// If a user with this id already exists, it is kept unchanged, and the computed short name
		// and variant go unused.
		Domain.Users.User user =
			_users.GetById(command.Id) ?? Domain.Users.User.CreateVirtual(command.Id, command.OwnerId, shortName, command.DisplayName, command.Email, avatarVariant);

		// This check runs after the user is prepared but before any save, so a duplicate
		// collaborator id throws with nothing persisted.
		var collaborator = _collaborators.GetByCollaboratorId(command.CollaboratorId);
		if (collaborator != null)
		{
			throw new InvalidOperation($"Collaborator with id {command.CollaboratorId} already exists");
		}

		// The display name comes from the profile user's registry, not the owner's, and the
		// collaborator records the profile user as both its editor and its creator.
		CollaboratorsNamesRegistry namesRegistry = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId);
		ICollaboratorDisplayName displayName = namesRegistry.CreateCollaboratorDisplayName(user.Id, user.DisplayName, _aliasBuilder, _shortNameBuilder);
		collaborator = CollaboratorBuilder.WithId(command.CollaboratorId)
			.ForUser(user.Id)
			.AsVirtual(isVirtual: true)
			.WithDisplayName(user.DisplayName, displayName)
			.WithEmail(user.EmailAddress)
			.WithAvatar(user.AvatarPath, user.AvatarVariant)
			.WithEditor(_userScope.UserId)
			.WithCreator(_userScope.UserId)
			.Build();

		_collaboratorsNamesRegistries.Save(namesRegistry, command);
		_users.Save(user, command);
		_collaborators.Save(collaborator, command);
	}
}
