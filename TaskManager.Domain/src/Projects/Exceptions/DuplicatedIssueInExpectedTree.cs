/*
 * Thrown as an invalid operation when an expected tree after an update lists the same issue twice.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class DuplicatedIssueInExpectedTree : InvalidOperation
    {
        public DuplicatedIssueInExpectedTree(Id<Issue> issueId)
            : base($"Issue {issueId} is duplicated in tree expected after update")
        {
        }
    }
}
