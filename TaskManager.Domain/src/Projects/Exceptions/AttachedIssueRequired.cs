/*
 * Thrown as an invalid operation when an issue is expected to be attached to a project but is not.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class AttachedIssueRequired : InvalidOperation
    {
        public AttachedIssueRequired(Id<Project> projectId, Id<Issue> issueId)
            : base($"Issued {issueId} is not attached to project {projectId}")
        {
        }
    }
}
