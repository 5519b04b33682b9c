/*
 * Invalid-operation error for an operation refused because the issue, named by its id, is
 * delegated.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class NotDelegatedIssueRequired : InvalidOperation
{
    public NotDelegatedIssueRequired(Id<Issue> issueId)
        : base($"Issue {issueId} is delegated")
    {
    }
}
