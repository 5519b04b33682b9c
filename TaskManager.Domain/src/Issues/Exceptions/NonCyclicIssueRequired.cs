/*
 * Invalid-operation error for an operation refused because the issue, named by its id, is cyclic.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class NonCyclicIssueRequired : InvalidOperation
{
    public NonCyclicIssueRequired(Id<Issue> issueId)
        : base($"Issue {issueId} is cyclic")
    {
    }
}
