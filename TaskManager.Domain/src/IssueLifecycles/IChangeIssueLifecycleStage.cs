/*
 * Carries an issue id and the lifecycle stage requested for that issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueLifecycles;

public interface IChangeIssueLifecycleStage
{
    public Id<Issue> IssueId { get; }
    public IssueLifecycleStage Stage { get; }
}
