/*
 * Records an editor setting an issue's Maybe flag and the resulting state. Its public constructor
 * is marked obsolete and points to DelaySetV1 with InfinityDelay instead.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueMarkedAsMaybe;

public class IssueMarkedAsMaybeV1 : DomainEvent
{
  public Id<Users.User> EditorId { get; protected set; }
  public Id<Issue> IssueId { get; protected set; }
  public bool Maybe { get; protected set; }
  public IssueState State { get; protected set; }

  protected IssueMarkedAsMaybeV1() { }

  [Obsolete("Use DelaySetV1 with InfinityDelay")]
  public IssueMarkedAsMaybeV1(Id<Users.User> editorId, Id<Issue> issueId, bool maybe, IssueState state)
  {
    EditorId = editorId;
    IssueId = issueId;
    Maybe = maybe;
    State = state;
  }
}
