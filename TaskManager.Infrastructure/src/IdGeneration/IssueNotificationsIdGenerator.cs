/*
 * Joins the issue's Value, the owner's Value and ':in'; for example, issue 'u1:42' and owner 'u7'
 * give 'u1:42:u7:in'.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueNotificationsIdGenerator : IGenerateIssueNotificationsId
{
    public Id<IssueNotifications> GenerateForIssue(Id<User> ownerUserId, Id<Issue> issue)
    {
        return issue.Value+":"+ownerUserId.Value+":in";
    }
}
