/*
 * Holds the ids needed to delete a project: the project and the editing user. The public
 * constructor sets both, while the protected parameterless one leaves them unset.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects
{
    public class DeleteProject : Command
    {
        public Id<Project> ProjectId { get; protected set; }
        public Id<User> EditorId { get; protected set; }

        protected DeleteProject()
        { }
        public DeleteProject(Id<Project> projectId, Id<User> editorId)
        {
            ProjectId = projectId;
            EditorId = editorId;
        }

    }
}
