/*
 * Thrown by ReplaceVirtualMember when the collaborator meant to replace a virtual member is itself
 * virtual.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class NonVirtualCollaboratorRequired : InvalidOperation
{
    public NonVirtualCollaboratorRequired(Id<Collaborator> collaboratorId)
        : base($"{collaboratorId} is virtual")
    {
    }
}
