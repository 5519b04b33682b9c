/*
 * Thrown as an invalid operation when a leaf issue that is locked is found.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
namespace TaskManager.Domain.Projects.Exceptions
{
    public class LockedLeafIssueFound : InvalidOperation
    {
        public LockedLeafIssueFound(Id<Issue> issueId) : base($"Issued {issueId} is locked")
        {
        }
    }
}
