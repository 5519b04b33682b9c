/*
 * Ids of the issues that an update attached and detached.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects
{
    public record UpdateResult(IReadOnlyCollection<Id<Issue>> AttachedIssues, IReadOnlyCollection<Id<Issue>> DetachedIssues);
}
