/*
 * Has the same shape as IssueMarkedAsActiveV1 without the Maybe flag, and can likewise be created
 * only through its protected constructor.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueMarkedAsActive;

public class IssueMarkedAsActiveV2 : DomainEvent
{
  public Id<Users.User> EditorId { get; protected set; }
  public Id<Issue> IssueId { get; protected set; }
  public IssueState State { get; protected set; }

  protected IssueMarkedAsActiveV2() { }
}
