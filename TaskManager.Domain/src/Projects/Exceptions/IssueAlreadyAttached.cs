/*
 * Thrown as an invalid operation when an issue is attached to a project that already has it.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class IssueAlreadyAttached : InvalidOperation
    {
        public IssueAlreadyAttached(Id<Issue> issueId, Id<Project> projectId)
            : base($"Issue {issueId} is already attached to project {projectId}")
        {
        }
    }
}
