/*
 * Invalid-operation error that refuses to make an issue cyclic and names the project it belongs
 * to; only the project id is passed in.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Projects;

namespace TaskManager.Domain.Issues.Exceptions;

public class ProjectIssueCannotBeCyclic : InvalidOperation
{
    public ProjectIssueCannotBeCyclic(Id<Project> projectId)
        : base($"Issue belong to project {projectId}, and cannot be cyclic")
    {
    }
}
