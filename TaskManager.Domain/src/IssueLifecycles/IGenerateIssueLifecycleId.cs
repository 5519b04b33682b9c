/*
 * Derives an issue lifecycle id from the owning user id plus the issue id, with the owner passed
 * first.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueLifecycles;

public interface IGenerateIssueLifecycleId : IGenerateEntityIdentifier
{
    public Id<IssueLifecycle> GenerateForIssue(Id<User> ownerUserId, Id<Issue> issue);
}
