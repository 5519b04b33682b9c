/*
 * Permission error from AddMember when a non-member adds someone to a non-empty group.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class OnlyMembersCanAddAnotherMembers : InvalidPermissions
{
    public OnlyMembersCanAddAnotherMembers(string message)
        : base(message)
    {
    }
}
