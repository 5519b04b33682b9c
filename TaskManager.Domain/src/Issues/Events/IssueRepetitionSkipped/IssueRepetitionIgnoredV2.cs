/*
 * Event data recording that one cycle occurrence of an issue was ignored. Both public constructors
 * funnel into one private constructor that assigns the five properties, so field assignment lives
 * in one place. One public constructor reads the values from a CycleOccurence; the other takes
 * them loose and then calls CloneCommonProperties with a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueRepetitionSkipped;

public class IssueRepetitionIgnoredV2 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; } = null!;

    public int CycleOccurrenceNumber { get; protected set; }

    public string CycleOccurrenceId { get; protected set; } = null!;

    public DateTime CycleOccurrenceDate { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueRepetitionIgnoredV2() { }
    
    public IssueRepetitionIgnoredV2(Id<Issue> issueId, CycleOccurence occurence): 
        this(issueId, occurence.CycleId, occurence.Number, occurence.Id, occurence.Date)
    { }

    public IssueRepetitionIgnoredV2(Id<Issue> issueId, Id<Cycle> cycleId, int cycleOccurrenceNumber, string cycleOccurrenceId, DateTime cycleOccurrenceDate, IDomainEvent sourceEvent) 
        : this(issueId, cycleId, cycleOccurrenceNumber, cycleOccurrenceId, cycleOccurrenceDate)
    {
        // Runs only after the chained private constructor has set all five properties.
        CloneCommonProperties(sourceEvent);
    }
    
    private IssueRepetitionIgnoredV2(Id<Issue> issueId, Id<Cycle> cycleId, int cycleOccurrenceNumber, string cycleOccurrenceId, DateTime cycleOccurrenceDate)
    {
        IssueId = issueId;
        CycleId = cycleId;
        CycleOccurrenceNumber = cycleOccurrenceNumber;
        CycleOccurrenceId = cycleOccurrenceId;
        CycleOccurrenceDate = cycleOccurrenceDate;
    }
}
