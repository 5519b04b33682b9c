/*
 * Thrown by RemoveMember when the target is the group's only remaining real member.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class LastMemberCannotBeRemoved : InvalidOperation
{
    public LastMemberCannotBeRemoved(string message)
        : base(message)
    {
    }
}
