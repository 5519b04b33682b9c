/*
 * Thrown as an invalid operation when a resolved issue is given where an unresolved one is
 * required.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class NotResolvedIssueRequired : InvalidOperation
    {
        public NotResolvedIssueRequired(Id<Issue> issueId)
            : base($"Issued {issueId} is resolved")
        {
        }
    }
}
