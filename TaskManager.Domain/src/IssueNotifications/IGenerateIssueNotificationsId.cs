/*
 * Derives an issue notifications id from the owning user's id and the issue id, with the owner
 * passed first.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueNotifications;

public interface IGenerateIssueNotificationsId : IGenerateEntityIdentifier
{
    public Id<IssueNotifications> GenerateForIssue(Id<User> ownerUserId, Id<Issue> issue);
}
