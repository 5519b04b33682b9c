/*
 * Read view of an issue lifecycle: its id and current stage.
 */
using TaskManager.Common;

namespace TaskManager.Domain.IssueLifecycles;

public interface IIssueLifecycle
{
    public Id<IssueLifecycle> Id { get; }
    public IssueLifecycleStage Stage { get; }
}
