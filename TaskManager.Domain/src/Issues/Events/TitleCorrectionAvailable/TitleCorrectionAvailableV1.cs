/*
 * Domain event carrying only an issue id, set by its public constructor.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.TitleCorrectionAvailable;

public class TitleCorrectionAvailableV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Parameterless form for subclasses or reflection.
    /// </summary>
    protected TitleCorrectionAvailableV1()
    {
    }

    public TitleCorrectionAvailableV1(Id<Issue> issueId)
    {
        IssueId = issueId;
    }
}
