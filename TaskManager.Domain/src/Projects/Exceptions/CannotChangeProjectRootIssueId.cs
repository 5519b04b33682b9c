/*
 * Thrown as an invalid operation when something tries to change a project's root issue id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class CannotChangeProjectRootIssueId : InvalidOperation
    {
        public CannotChangeProjectRootIssueId(Id<Project> projectId)
            : base($"Cannot change project {projectId} root issueId")
        {
        }
    }
}
