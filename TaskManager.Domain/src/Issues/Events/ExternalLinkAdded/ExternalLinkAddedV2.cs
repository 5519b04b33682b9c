/*
 * An event for an external link attached to an issue, with the same fields as ExternalLinkAddedV1
 * plus an optional ExternalId. One constructor copies its arguments. The other reuses it through
 * constructor chaining and then copies the shared event properties from an existing event.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.ExternalLinkAdded;

public class ExternalLinkAddedV2 : DomainEvent
{
    public long ExternalLinkId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public ExternalLinkType Type { get; protected set; }
    public string Url { get; protected set; }
    /// <summary>
    /// This is nullable, so the event can describe a link that has no external identifier; nothing
    /// here checks the value.
    /// </summary>
    public string? ExternalId { get; protected set; }
    public Id<User> CreatedByUserId { get; protected set; }

    protected ExternalLinkAddedV2() { }

    public ExternalLinkAddedV2(
        long externalLinkId, 
        Id<Issue> issueId, 
        ExternalLinkType type, 
        string url,
        string? externalId,
        Id<User> createdByUserId)
    {
        ExternalLinkId = externalLinkId;
        IssueId = issueId;
        Type = type;
        Url = url;
        ExternalId = externalId;
        CreatedByUserId = createdByUserId;
    }

    /// <summary>
    /// The link fields go through the six-argument constructor first, so both constructors assign
    /// them in exactly the same way.
    /// </summary>
    public ExternalLinkAddedV2(long externalLinkId, Id<Issue> issueId, 
        ExternalLinkType type, string url, string? externalId, Id<User> createdByUserId,
        IDomainEvent sourceEvent) : 
        this(externalLinkId, issueId, type, url, externalId, createdByUserId)
    {
        // This runs after the chained constructor has finished, so every link field is already set
        // when CloneCommonProperties copies from sourceEvent.
        CloneCommonProperties(sourceEvent);
    }
}
