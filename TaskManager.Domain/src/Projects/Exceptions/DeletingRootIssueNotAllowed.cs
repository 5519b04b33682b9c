/*
 * Thrown as an invalid operation when a delete targets the issue that is a project's root.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class DeletingRootIssueNotAllowed : InvalidOperation
    {
        public DeletingRootIssueNotAllowed(Id<Issue> issueId, Id<Project> projectId)
            : base($"Issue {issueId} is project {projectId} root and cannot be deleted")
        {
        }
    }
}
