/*
 * Thrown as an invalid operation when a subtree is to be attached under an issue that does not
 * exist in the project.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class TreeNodeToAttachSubtreeNotFound : InvalidOperation
    {
        public TreeNodeToAttachSubtreeNotFound(Id<Project> projectId, Id<Issue> issueId)
            : base($"Cannot attach subtree to not existing issue {issueId} in project {projectId}")
        {
        }
    }
}
