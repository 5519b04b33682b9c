/*
 * Thrown as an invalid operation when an issue looked up in a project is not attached there.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class IssueNotFoundInProject : InvalidOperation
    {
        public IssueNotFoundInProject(Id<Issue> issueId, Id<Project> projectId)
            : base($"Issue {issueId} is not attached to project {projectId}")
        {
        }
    }
}
