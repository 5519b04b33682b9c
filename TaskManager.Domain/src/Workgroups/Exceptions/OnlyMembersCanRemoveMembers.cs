/*
 * Permission error from RemoveMember when the editor is not a group member.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class OnlyMembersCanRemoveMembers : InvalidPermissions
{
    public OnlyMembersCanRemoveMembers(string message)
        : base(message)
    {
    }
}
