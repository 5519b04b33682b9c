/*
 * Help-provided event naming the editor and the issue, without the assignee field of the V1 event.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpProvided;

public class IssueHelpProvidedV2 : DomainEvent, IChangeIssueNotifications
{
    public Id<User> EditorId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }
    
    protected IssueHelpProvidedV2() { }

    /// <summary>
    /// Sets both ids through the other constructor first, then calls CloneCommonProperties with the
    /// source event.
    /// </summary>
    public IssueHelpProvidedV2(Id<User> editorId, Id<Issue> issueId, IDomainEvent sourceEvent) : this(editorId, issueId)
    {
        CloneCommonProperties(sourceEvent);
    }

    public IssueHelpProvidedV2(Id<User> editorId, Id<Issue> issueId)
    {
        EditorId = editorId;
        IssueId = issueId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
