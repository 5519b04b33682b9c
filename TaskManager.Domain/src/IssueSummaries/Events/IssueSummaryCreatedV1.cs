/*
 * First event raised by the IssueSummary constructor; its handler sets the summary Id and starts
 * Status at NotAvailable.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueSummaries.Events;

public class IssueSummaryCreatedV1: DomainEvent, IInitializeStream
{
    public Id<IssueSummary> SummaryId { get; protected set; }

    public IssueSummaryCreatedV1(Id<IssueSummary> summaryId)
    {
        SummaryId = summaryId;
    }

    protected IssueSummaryCreatedV1()
    {
    }
}
