/*
 * Superseded help-provided event that also carried the assignee. It has only a protected
 * constructor, so code outside derived types cannot build one directly.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpProvided;

[Obsolete("Use IssueHelpProvidedV2 instead")]
public class IssueHelpProvidedV1 : DomainEvent, IChangeIssueNotifications
{
    public Id<User> EditorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<User> AssigneeId { get; protected set; }

    protected IssueHelpProvidedV1() { }

    public Id<Issue> GetIssueId() => IssueId;
}
