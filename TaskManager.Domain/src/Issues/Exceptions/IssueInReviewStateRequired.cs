/*
 * Invalid-object-state error for an issue that is not in the in-review state, with its id at the
 * end of the message.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueInReviewStateRequired : InvalidObjectState
{
    public IssueInReviewStateRequired(Id<Issue> issueId)
        : base($"Issue id is not in 'in review' state {issueId}")
    {
    }
}
