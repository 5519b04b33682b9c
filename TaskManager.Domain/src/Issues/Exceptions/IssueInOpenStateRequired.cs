/*
 * Invalid-object-state error for an issue that is not open, with the issue id appended after the
 * message text.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueInOpenStateRequired : InvalidObjectState
{
    public IssueInOpenStateRequired(Id<Issue> issueId)
        : base($"Issue id is not in open state {issueId}")
    {
    }
}
