/*
 * Invalid-operation error refusing an action because the issue, whose id the message names, is in
 * review.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueInReviewForbidden : InvalidOperation
{
    public IssueInReviewForbidden(Id<Issue> issueId) 
        : base($"Issue {issueId} is in review")
    {
    }
}
