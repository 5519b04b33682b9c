/*
 * Builds a seen-log id as owner user id, issue id, then ':iasl', giving each user a separate,
 * repeatable id per issue.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueActivityStreamSeenLogIdGenerator : IGenerateIssueActivityStreamSeenLogId
{
    public Id<IssueActivityStreamSeenLog> GenerateForIssue(Id<Issue> issue, Id<User> ownerUserId)
    {
        return $"{ownerUserId}:{issue}:iasl";
    }
}
