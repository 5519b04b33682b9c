/*
 * Event recording that an issue was attached to a summary and by which user.
 * IssueSummary.AttachIssue fills EditorId from the creator's UserId, and the handler stores
 * IssueId on the summary.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueSummaries.Events;

public class IssueSummaryIssueAttachedV1 : DomainEvent
{
    public Id<IssueSummary> SummaryId { get; protected set; }
    
    public Id<User> EditorId { get; protected set; }
    
    /// <summary>
    /// When applied, this replaces any issue id the summary held before.
    /// </summary>
    public Id<Issue> IssueId { get; protected set; }

    public IssueSummaryIssueAttachedV1(Id<IssueSummary> summaryId, Id<User> editorId, Id<Issue> issueId)
    {
        SummaryId = summaryId;
        EditorId = editorId;
        IssueId = issueId;
    }

    protected IssueSummaryIssueAttachedV1()
    {
    }
}
