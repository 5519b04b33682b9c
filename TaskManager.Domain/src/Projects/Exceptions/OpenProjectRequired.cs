/*
 * Thrown as an invalid operation when an action needs an open project but the project is closed.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class OpenProjectRequired : InvalidOperation
    {
        public OpenProjectRequired(Id<Project> projectId)
            : base($"Project {projectId} is closed")
        {
        }
    }
}
