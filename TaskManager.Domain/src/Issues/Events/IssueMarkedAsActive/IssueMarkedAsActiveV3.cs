/*
 * Marked-active event that adds an optional removed assignee, an optional previous state and an
 * optional RemovedDelay. It implements IIssueEvent and has only a protected constructor.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueMarkedAsActive;

public class IssueMarkedAsActiveV3 : DomainEvent, IIssueEvent
{
  public Id<Users.User>? RemovedAssigneeId { get; protected set; }
  public Id<Users.User> EditorId { get; protected set; }

  public Id<Issue> IssueId { get; protected set; }

  public IssueState State { get; protected set; }

  public IssueState? PreviousState { get; protected set; }

  public RemovedDelay? RemovedDelay { get; protected set; }

  protected IssueMarkedAsActiveV3() { }

  public Id<Issue> GetIssueId() => IssueId;
}
