/*
 * Issue-marked-active event with editor, issue, Maybe flag and state. Its only constructor is
 * protected, so only derived types or reflection can create it.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueMarkedAsActive;

public class IssueMarkedAsActiveV1 : DomainEvent
{
  public Id<Users.User> EditorId { get; protected set; }
  public Id<Issue> IssueId { get; protected set; }
  public bool Maybe { get; protected set; }
  public IssueState State { get; protected set; }

  protected IssueMarkedAsActiveV1() { }
}
