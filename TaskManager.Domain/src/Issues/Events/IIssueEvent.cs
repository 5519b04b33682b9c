/*
 * Domain event tied to one issue, which returns that issue's id through a method.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

public interface IIssueEvent : IDomainEvent, IEvent
{
    Id<Issue> GetIssueId();
}
