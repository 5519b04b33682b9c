/*
 * Event that IssueHelpRequests.Reset applies while a helper is pending. Handling it clears
 * HelperUserId, and GetIssueId exposes the issue for notification changes.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestsReset;

public class IssueHelpRequestsResetV1: DomainEvent, IChangeIssueNotifications
{
    public Id<Issue> IssueId { get; protected set; } = default!;

    protected IssueHelpRequestsResetV1() { }

    public IssueHelpRequestsResetV1(Id<Issue> issueId)
    {
        IssueId = issueId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
