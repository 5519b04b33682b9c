/*
 * Permission error thrown by Delete when the editor is not a member.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class OnlyMemberCanDeleteWorkgroup : InvalidPermissions
{
    public OnlyMemberCanDeleteWorkgroup(string message)
        : base(message)
    {
    }
}
