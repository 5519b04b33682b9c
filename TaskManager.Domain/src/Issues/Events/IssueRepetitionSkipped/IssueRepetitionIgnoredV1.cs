/*
 * Event data recording that one cycle occurrence of an issue was ignored. It copies the
 * occurrence's cycle ID, number, ID and date into flat properties.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueRepetitionSkipped;

public class IssueRepetitionIgnoredV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; } = null!;

    public int CycleOccurrenceNumber { get; protected set; }

    public string CycleOccurrenceId { get; protected set; } = null!;

    public DateTime CycleOccurrenceDate { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueRepetitionIgnoredV1() { }

    /// <summary>
    /// The Obsolete attribute directs callers to IssueRepetitionIgnoredV2, which holds the same
    /// properties and also accepts loose values with a source event.
    /// </summary>
    [Obsolete("Use IssueRepetitionIgnoredV2 instead")]
    public IssueRepetitionIgnoredV1(Id<Issue> issueId, CycleOccurence occurence)
    {
        IssueId = issueId;
        CycleId = occurence.CycleId;
        CycleOccurrenceNumber = occurence.Number;
        CycleOccurrenceId = occurence.Id;
        CycleOccurrenceDate = occurence.Date;
    }
}
