/*
 * Thrown as an invalid operation when an issue with children is given where a leaf is required.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class LeafIssueRequired : InvalidOperation
    {
        public LeafIssueRequired(Id<Issue> issueId)
            : base($"Issue {issueId} has children")
        {
        }
    }
}
