/*
 * Records a collaborator moving an issue to review, and implements IIssueEvent and
 * IChangeRemoteIssueListAssignation. Its public constructor is obsolete in favour of
 * IssueMovedToReviewV2.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueMovedToReview;

public class IssueMovedToReviewV1 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation
{
  public Id<Users.User> CollaboratorId { get; protected set; }
  public Id<Issue> IssueId { get; protected set; }

  protected IssueMovedToReviewV1() { }

  [Obsolete("Use IssueMovedToReviewV2")]
  public IssueMovedToReviewV1(Id<Issue> issueId, Id<Users.User> collaboratorId)
  {
    IssueId = issueId;
    CollaboratorId = collaboratorId;
  }

  public Id<Issue> GetIssueId() => IssueId;
}
