/*
 * Event recording that the attached issue was detached from a summary. DetachIssue raises it only
 * when an issue is attached, passing that issue's id, and the handler clears IssueId.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueSummaries.Events;

public class IssueSummaryIssueDetachedV1 : DomainEvent
{
    public Id<IssueSummary> SummaryId { get; protected set; }
    
    public Id<User> EditorId { get; protected set; }
    
    /// <summary>
    /// Holds the issue that was attached before the detach, not a new one.
    /// </summary>
    public Id<Issue> IssueId { get; protected set; }

    public IssueSummaryIssueDetachedV1(Id<IssueSummary> summaryId, Id<User> editorId, Id<Issue> issueId)
    {
        SummaryId = summaryId;
        EditorId = editorId;
        IssueId = issueId;
    }

    protected IssueSummaryIssueDetachedV1()
    {
    }
}
