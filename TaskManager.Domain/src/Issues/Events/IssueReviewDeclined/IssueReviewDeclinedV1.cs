/*
 * Event data recording that a review was declined. It names the requester and the assignee
 * separately, along with the issue and the state it moves to. GetIssueId serves IIssueEvent, and
 * the other two interfaces are carried without extra members.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueReviewDeclined;

public class IssueReviewDeclinedV1 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<User> RequesterId { get; protected set; } = null!;

    public Id<User> AssigneeId { get; protected set; } = null!;

    public IssueState TargetState { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueReviewDeclinedV1() { }

    /// <summary>
    /// Requester and assignee are separate arguments of the same type, so swapping them still
    /// compiles.
    /// </summary>
    public IssueReviewDeclinedV1(Id<Issue> issueId, Id<User> requesterId, Id<User> assigneeId, IssueState targetState)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        AssigneeId = assigneeId;
        TargetState = targetState;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
