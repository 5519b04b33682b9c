/*
 * An event that affects issue notifications and exposes the affected issue's id through a method.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssueNotifications;

public interface IChangeIssueNotifications : IEvent
{
    public Id<Issue> GetIssueId();
}
