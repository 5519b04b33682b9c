/*
 * Derives an issue's overdue observer id as the issue's Value plus ':ioo', so each issue maps to
 * one repeatable id.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueOverdueObservers;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueOverdueObserverIdGenerator : IGenerateIssueOverdueObserverId
{
    public Id<IssueOverdueObserver> GenerateForIssue(Id<Issue> issueId)
    {
        return issueId.Value+":ioo";
    }
}
