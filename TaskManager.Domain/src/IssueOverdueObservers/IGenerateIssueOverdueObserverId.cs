/*
 * Derives an issue's overdue observer id from the issue id alone, with no user id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueOverdueObservers;

public interface IGenerateIssueOverdueObserverId : IGenerateEntityIdentifier
{
    public Id<IssueOverdueObserver> GenerateForIssue(Id<Issue> issueId);
}
