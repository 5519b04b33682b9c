/*
 * Thrown as an invalid operation when something tries to detach a project's root issue.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class CannotDetachProjectRootIssue : InvalidOperation
    {
        public CannotDetachProjectRootIssue(Id<Project> projectId)
            : base($"Cannot detach project {projectId} root issue")
        {
        }
    }
}
