/*
 * Outcome of a delete: whether it happened and which issues were detached.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects
{
    public record DeleteResult(bool Deleted, IReadOnlyCollection<Id<Issue>> DetachedIssues);
}
