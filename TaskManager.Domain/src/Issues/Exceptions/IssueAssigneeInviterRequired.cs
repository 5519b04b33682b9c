/*
 * Invalid-permissions error with a fixed message demanding an issue assignee inviter.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueAssigneeInviterRequired : InvalidPermissions
{
    public IssueAssigneeInviterRequired()
        : base("Issue assignee inviter required")
    {
    }
}
