/*
 * Invites a stored collaborator on behalf of the current user, and saves only when the domain call
 * reports a change.
 */
using TaskManager.Domain.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class InviteCollaboratorHandler : IHandleCommand<InviteCollaborator>
    {
        private readonly ICollaboratorsRepository _collaboratorsRepository;
        private readonly UserProfile _currentUserProfile;

        public InviteCollaboratorHandler(ICollaboratorsRepository collaboratorsRepository, UserProfile currentUserProfile)
        {
            _collaboratorsRepository = collaboratorsRepository;
            _currentUserProfile = currentUserProfile;
        }

        public void Handle(InviteCollaborator command)
        {
            var collaborator = _collaboratorsRepository.GetByUserId(command.CollaboratorUserId);
            // An unknown user id is ignored silently instead of failing the command.
            if (collaborator == null)
            {
                return;
            }
            // A false result skips the save, so nothing is recorded for this command.
            if (collaborator.InviteCollaborator(_currentUserProfile.UserId, command.Language))
            {
                _collaboratorsRepository.Save(collaborator, command);
            }
        }
    }
}
