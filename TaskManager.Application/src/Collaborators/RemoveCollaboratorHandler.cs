/*
 * Marks a collaborator as removed, unless it is the current user's own, and frees its display name
 * in that user's names registry. The registry is saved only when the name was found there. The
 * collaborator is saved only when marking it actually changed it.
 */
using TaskManager.Application.Users;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class RemoveCollaboratorHandler : IHandleCommand<RemoveCollaborator>
    {
        private readonly UserProfile _scopeUserProfile;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly ICollaboratorsNamesRegistriesRepository _collaboratorsNamesRegistries;

        public RemoveCollaboratorHandler(UserProfile scopeUserProfile, ICollaboratorsRepository collaborators, ICollaboratorsNamesRegistriesRepository collaboratorsNamesRegistries)
        {
            _collaboratorsNamesRegistries = collaboratorsNamesRegistries;
            _scopeUserProfile = scopeUserProfile;
            _collaborators = collaborators;
        }

        public void Handle(RemoveCollaborator command)
        {
            // No null check follows, so the id must refer to a stored collaborator.
            var collaborator = _collaborators.GetByCollaboratorId(command.CollaboratorId);
            if (collaborator.UserId == _scopeUserProfile.UserId)
            {
                // you cannot remove yourself
                return;
            }
            // Captured before MarkAsRemoved, so the release uses the name as it was before that
            // call.
            var displayName = collaborator.DisplayName;
            if (collaborator.MarkAsRemoved())
            {
                var registry = _collaboratorsNamesRegistries.GetForUser(_scopeUserProfile.UserId);
                var isFound = registry.ReleaseCollaboratorDisplayName(collaborator.UserId, displayName);
                if (isFound)
                {
                    _collaboratorsNamesRegistries.Save(registry, command);
                }
                _collaborators.Save(collaborator, command);
            }
        }
    }
}
