/*
 * Exception raised when an operation needs a virtual collaborator; the message includes its id.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Collaborators;

public class VirtualCollaboratorRequired : InvalidObjectState
{
    public VirtualCollaboratorRequired(Collaborator collaborator) : base($"Collaborator {collaborator.Id} is not virtual") {}
}
