/*
 * Event recording that a help request on an issue was cancelled, naming the editor and the issue.
 * It implements IChangeIssueNotifications and exposes the issue id through GetIssueId.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestCancelled;

public class IssueHelpRequestCancelledV3 : DomainEvent, IChangeIssueNotifications
{
    public Id<User> EditorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    protected IssueHelpRequestCancelledV3() { }

    public IssueHelpRequestCancelledV3(Id<User> editorId, Id<Issue> issueId)
    {
        EditorId = editorId;
        IssueId = issueId;
    }

    /// <summary>
    /// The chained constructor assigns both ids before CloneCommonProperties runs with the source
    /// event.
    /// </summary>
    public IssueHelpRequestCancelledV3(Id<User> editorId, Id<Issue> issueId, IDomainEvent sourceEvent)
        : this(editorId, issueId)
    {
        CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
