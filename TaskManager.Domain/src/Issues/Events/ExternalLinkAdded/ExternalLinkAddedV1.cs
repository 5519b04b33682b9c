/*
 * An obsolete event for an external link attached to an issue. It keeps a numeric link id, the
 * link's ExternalLinkType, the URL and the creating user, and its public constructor only copies
 * its arguments into the protected-set properties.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.ExternalLinkAdded;

/// <summary>
/// A bare Obsolete attribute only raises compiler warnings where the class is used, so it can still
/// be referenced and constructed.
/// </summary>
[Obsolete]
public class ExternalLinkAddedV1 : DomainEvent
{
    public long ExternalLinkId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public ExternalLinkType Type { get; protected set; }
    public string Url { get; protected set; }
    public Id<User> CreatedByUserId { get; protected set; }

    protected ExternalLinkAddedV1() { }

    public ExternalLinkAddedV1(long externalLinkId, 
        Id<Issue> issueId, 
        ExternalLinkType type, 
        string url, 
        Id<User> createdByUserId)
    {
        ExternalLinkId = externalLinkId;
        IssueId = issueId;
        Type = type;
        Url = url;
        CreatedByUserId = createdByUserId;
    }
}
