/*
 * Domain event carrying the new content of an issue summary. IssueSummary raises it from EditText
 * and SetContentAvailable, and its handler copies Content onto the summary.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueSummaries.Events;

public class IssueSummaryContentChangedV1: DomainEvent
{
    public Id<IssueSummary> SummaryId { get; protected set; }
    
    public IssueSummaryContent? Content { get; set; }
    
    public IssueSummaryContentChangedV1(Id<IssueSummary> summaryId, IssueSummaryContent? content)
    {
        SummaryId = summaryId;
        Content = content;
    }

    protected IssueSummaryContentChangedV1()
    {
    }
}
