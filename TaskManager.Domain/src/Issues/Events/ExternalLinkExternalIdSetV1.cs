/*
 * Event carrying a numeric external link id, the issue id and an external id string, all set by
 * the public constructor; protected setters leave later changes to derived types only.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events;

public class ExternalLinkExternalIdSetV1 : DomainEvent
{
    public long ExternalLinkId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; } = default!;
    public string ExternalId { get; protected set; } = default!;

    protected ExternalLinkExternalIdSetV1()
    {
    }

    public ExternalLinkExternalIdSetV1(long externalLinkId, Id<Issue> issueId, string externalId)
    {
        ExternalLinkId = externalLinkId;
        IssueId = issueId;
        ExternalId = externalId;
    }
}
