/*
 * Thrown by ReplaceVirtualMember when the virtual collaborator has not yet been converted to a
 * real one; the message names its id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class ConvertedCollaboratorRequired : InvalidOperation
{
    public ConvertedCollaboratorRequired(Id<Collaborator> collaboratorId)
        : base($"Virtual {collaboratorId} must be converted first")
    {
    }
}
