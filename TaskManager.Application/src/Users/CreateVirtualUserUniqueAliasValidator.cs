/*
 * Rejects a virtual-user creation whose alias is already taken in the current profile user's
 * collaborator names registry; a blank or missing alias skips the check entirely.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class CreateVirtualUserUniqueAliasValidator : IValidateCommand<CreateVirtualUser>
{
    private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
    private readonly UserProfile _userScope;

    public CreateVirtualUserUniqueAliasValidator(
        ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries,
        UserProfile userScope
    )
    {
        _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
        _userScope = userScope;
    }

    public void Validate(CreateVirtualUser command)
    {
        if (string.IsNullOrWhiteSpace(command.Alias))
        {
            return;
        }
        // Availability is asked of the profile user's registry, with the new user's id passed
        // along with the alias.
        var availableAlias = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId).IsAliasAvailable(command.Id, command.Alias);
        if (!availableAlias)
        {
            throw new InvalidObjectState("Alias duplicated");
        }
    }
}
