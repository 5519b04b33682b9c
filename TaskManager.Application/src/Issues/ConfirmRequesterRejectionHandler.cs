/*
 * Handles ConfirmRequesterRejection commands through IHandleCommand, receiving the issues and
 * collaborators repositories in its constructor and keeping them in readonly fields.
 */
using TaskManager.Application.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class ConfirmRequesterRejectionHandler : IHandleCommand<ConfirmRequesterRejection>
    {
        private readonly IIssuesRepository _issuesRepository;
        private readonly ICollaboratorsRepository _collaboratorsRepository;

        public ConfirmRequesterRejectionHandler(IIssuesRepository issuesRepository, ICollaboratorsRepository collaboratorsRepository)
        {
            _issuesRepository = issuesRepository;
            _collaboratorsRepository = collaboratorsRepository;
        }

        public void Handle(ConfirmRequesterRejection command)
        {
            
        }
    }
}
