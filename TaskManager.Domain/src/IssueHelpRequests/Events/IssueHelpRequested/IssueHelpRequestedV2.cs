/*
 * Event raised when a user asks a collaborator for help on an issue. When IssueHelpRequests
 * applies it, the aggregate copies HelperUserId into its state. Both public constructors fill the
 * same three ids; one also copies shared metadata from another event.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequested;

public class IssueHelpRequestedV2: DomainEvent, IChangeIssueNotifications, IEvent
{
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }  = default!;
    public Id<User> HelperUserId { get; protected set; }

    protected IssueHelpRequestedV2() { }

    /// <summary>
    /// Chains to the id-only constructor first. Only then does CloneCommonProperties copy the
    /// common DomainEvent properties from sourceEvent.
    /// </summary>
    public IssueHelpRequestedV2(Id<User> editorId, Id<Issue> issueId, Id<User> helperUserId, IDomainEvent sourceEvent) :
        this(editorId, issueId, helperUserId)
    {
        CloneCommonProperties(sourceEvent);
    }

    public IssueHelpRequestedV2(Id<User> editorId, Id<Issue> issueId, Id<User> helperUserId)
    {
        EditorId = editorId;
        IssueId = issueId;
        HelperUserId = helperUserId;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
