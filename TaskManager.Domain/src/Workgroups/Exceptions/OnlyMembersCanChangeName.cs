/*
 * Permission error from ChangeName when the editor is not a group member.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class OnlyMembersCanChangeName : InvalidPermissions
{
    public OnlyMembersCanChangeName(string message)
        : base(message)
    {
    }
}
