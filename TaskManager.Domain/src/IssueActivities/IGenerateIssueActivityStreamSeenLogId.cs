/*
 * Derives an activity stream seen-log id from both the issue id and the owning user's id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities;

public interface IGenerateIssueActivityStreamSeenLogId
{
    public Id<IssueActivityStreamSeenLog> GenerateForIssue(Id<Issue> issue, Id<User> ownerUserId);
}
