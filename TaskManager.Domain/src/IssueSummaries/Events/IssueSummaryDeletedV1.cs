/*
 * Event raised by IssueSummary.Delete, which refuses while an issue is attached. It records who
 * deleted the summary, and its handler changes no summary state.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueSummaries.Events;

public class IssueSummaryDeletedV1: DomainEvent, IRemoveStream
{
    public Id<IssueSummary> SummaryId { get; protected set; }

    public Id<User> EditorId { get; protected set; }
    
    public IssueSummaryDeletedV1(Id<IssueSummary> summaryId, Id<User> editorId)
    {
        SummaryId = summaryId;
        EditorId = editorId;
    }

    protected IssueSummaryDeletedV1()
    {
    }
}
