/*
 * Thrown as an invalid operation when an issue's expected parent is not found in the project tree.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class ParentRequired : InvalidOperation
    {
        public ParentRequired(Id<Project> projectId, Id<Issue> issueId) :
            base($"Issue {issueId} not found in project {projectId} tree")
        {
        }
    }
}
