/*
 * Builds an issue lifecycle id as issue id, owner user id, then ':il'; the parameters take the
 * owner first, but the string puts the issue first.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueLifecycleIdGenerator : IGenerateIssueLifecycleId
{
    public Id<IssueLifecycle> GenerateForIssue(Id<User> ownerUserId, Id<Issue> issue)
    {
        return $"{issue}:{ownerUserId}:il";
    }
}
