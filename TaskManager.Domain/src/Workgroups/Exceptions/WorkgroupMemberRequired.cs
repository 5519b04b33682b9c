/*
 * Permission error from ReplaceVirtualMember and SetAvatarPath when a user is not a member.
 */
using TaskManager.Common.Exceptions;


namespace TaskManager.Domain.Workgroups.Exceptions;

public class WorkgroupMemberRequired : InvalidPermissions
{
    public WorkgroupMemberRequired(string message) : base(message)
    {
    }
}
