/*
 * Rejects an UpdateCollaborator command whose alias is already taken in a names registry, and
 * skips the check when no alias is given.
 */
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class CollaboratorAliasUniqueValidator : IValidateCommand<UpdateCollaborator>
    {
        private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;
        private readonly UserProfile _userScope;

        public CollaboratorAliasUniqueValidator(ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries, UserProfile userScope)
        {
            _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
            _userScope = userScope;
        }

        public void Validate(UpdateCollaborator command)
        {
            if (string.IsNullOrWhiteSpace(command.Alias))
            {
                return;
            }
            // The registry is looked up for the scoped user rather than the command's owner, so
            // uniqueness holds within the current user's registry.
            var registry = _collaboratorsNamesRegistries.GetForUser(_userScope.UserId);
            var isAvailable = registry.IsAliasAvailable(command.UserId, command.Alias);
            if (!isAvailable)
            {
                throw new InvalidObjectState("Alias duplicated");
            }
        }
    }
}
