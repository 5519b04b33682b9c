/*
 * Thrown by ReplaceVirtualMember when the member being replaced is not recorded as virtual; the
 * message names the user.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class VirtualMemberRequired : InvalidOperation
{
    public VirtualMemberRequired(Id<User> userId)
        : base($"{userId} is not a virtual member")
    {
    }
}
