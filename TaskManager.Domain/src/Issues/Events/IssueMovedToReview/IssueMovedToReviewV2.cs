/*
 * Moved-to-review event that carries the assignee and the requester instead of a single
 * collaborator, and also implements IChangeIssueNotifications. The source-event overload chains to
 * the three-argument constructor before calling the inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueMovedToReview;

public class IssueMovedToReviewV2 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
  public Id<Users.User> RequesterId { get; protected set; }
  public Id<Users.User> AssigneeId { get; protected set; }
  public Id<Issue> IssueId { get; protected set; }

  protected IssueMovedToReviewV2() { }

  /// <summary>
  /// assigneeId comes before requesterId. Both are user ids, so a call that swaps them still
  /// compiles.
  /// </summary>
  public IssueMovedToReviewV2(Id<Issue> issueId, Id<Users.User> assigneeId, Id<Users.User> requesterId)
  {
    IssueId = issueId;
    RequesterId = requesterId;
    AssigneeId = assigneeId;
  }

  public IssueMovedToReviewV2(Id<Issue> issueId, Id<Users.User> assigneeId, Id<Users.User> requesterId, IDomainEvent sourceEvent)
      : this(issueId, assigneeId, requesterId)
  {
    CloneCommonProperties(sourceEvent);
  }

  public Id<Issue> GetIssueId() => IssueId;
}
