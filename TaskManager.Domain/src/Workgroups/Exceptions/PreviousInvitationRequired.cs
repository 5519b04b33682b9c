/*
 * Invalid-operation error with a fixed message saying that no previous invitation was provided.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class PreviousInvitationRequired : InvalidOperation
{
    public PreviousInvitationRequired() 
        : base("Previous invitation not provided")
    {
    }
}
