/*
 * Event setting a summary's status. IssueSummary raises it from SetProcessing, SetError and
 * SetNotAvailable, and from SetContentAvailable after the content event.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueSummaries.Events;

public class IssueSummaryStatusChangedV1 : DomainEvent
{
    public Id<IssueSummary> SummaryId { get; protected set; }
    
    public IssueSummaryStatus Status { get; set; }

    public IssueSummaryStatusChangedV1(Id<IssueSummary> summaryId, IssueSummaryStatus status)
    {
        SummaryId = summaryId;
        Status = status;
    }

    protected IssueSummaryStatusChangedV1()
    {
    }
}
