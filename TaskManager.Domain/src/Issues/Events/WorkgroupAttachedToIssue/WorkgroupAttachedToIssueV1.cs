/*
 * Event recording that a requester attached a workgroup to an issue. Besides DomainEvent it
 * implements the issue-event, remote list assignation and issue-notification interfaces, so it can
 * be consumed through any of them; GetIssueId just returns IssueId.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Events.WorkgroupAttachedToIssue;

public class WorkgroupAttachedToIssueV1 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation,
    IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; } = default!;
    public Id<User> RequesterId { get; protected set; } = default!;
    public Id<Workgroup> WorkgroupId { get; protected set; } = default!;

    public WorkgroupAttachedToIssueV1(Id<Issue> issueId, Id<User> requesterId, Id<Workgroup> workgroupId)
    {
        IssueId = issueId;
        RequesterId = requesterId;
        WorkgroupId = workgroupId;
    }

    protected WorkgroupAttachedToIssueV1()
    {
    }

    public Id<Issue> GetIssueId()
        => IssueId;
}
