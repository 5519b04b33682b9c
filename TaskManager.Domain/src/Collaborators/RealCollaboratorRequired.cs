/*
 * Exception raised when an operation needs a real collaborator; the message includes the
 * collaborator's id.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Collaborators;

public class RealCollaboratorRequired : InvalidObjectState
{
    public RealCollaboratorRequired(Collaborator collaborator) : base($"Collaborator {collaborator.Id} is not reals") {}
}
