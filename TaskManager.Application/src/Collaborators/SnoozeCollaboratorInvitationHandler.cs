/*
 * Snoozes the invitation proposal of a user's collaborator, and saves only when the collaborator
 * exists and the domain call returns true.
 */
using TaskManager.Domain.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    public class SnoozeCollaboratorInvitationHandler : IHandleCommand<SnoozeCollaboratorInvitation>
    {
        private readonly ICollaboratorsRepository _collaboratorsRepository;

        public SnoozeCollaboratorInvitationHandler(ICollaboratorsRepository collaboratorsRepository)
        {
            _collaboratorsRepository = collaboratorsRepository;
        }

        public void Handle(SnoozeCollaboratorInvitation command)
        {
            var collaborator = _collaboratorsRepository.GetByUserId(command.CollaboratorUserId);
            // The null check short-circuits, so an unknown user causes no call and no save.
            if (collaborator != null && collaborator.SnoozeInvitationProposal())
            {
                _collaboratorsRepository.Save(collaborator, command);
            }
        }
    }
}
