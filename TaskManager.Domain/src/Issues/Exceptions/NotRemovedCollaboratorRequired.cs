/*
 * Invalid-object-state error with a fixed message requiring a collaborator who has not been
 * removed.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class NotRemovedCollaboratorRequired : InvalidObjectState
{
    public NotRemovedCollaboratorRequired()
        : base("Not removed collaborator required")
    {
    }
}
