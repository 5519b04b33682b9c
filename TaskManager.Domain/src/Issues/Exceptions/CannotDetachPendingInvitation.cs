/*
 * Invalid-operation error with a fixed message refusing to detach a pending invitation.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CannotDetachPendingInvitation : InvalidOperation
{
    public CannotDetachPendingInvitation()
        : base("Cannot detach pending invitation")
    {
    }
}
