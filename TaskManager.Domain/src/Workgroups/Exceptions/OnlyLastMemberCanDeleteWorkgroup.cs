/*
 * Permission error thrown by Delete unless exactly one real member remains.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class OnlyLastMemberCanDeleteWorkgroup : InvalidPermissions
{
    public OnlyLastMemberCanDeleteWorkgroup(string message)
        : base(message)
    {
    }
}
