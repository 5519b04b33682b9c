/*
 * Makes a project visible for one user by loading or creating that user's visibility record for
 * the project, marking it visible and saving it.
 */
using TaskManager.Common;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

public class MarkProjectAsVisible : Command
{
    public Id<Domain.Projects.Project> ProjectId { get; set; } = null!;
    public Id<User> EditorUserId { get; set; } = null!;
}

public class MarkProjectAsVisibleHandler(
    IProjectVisibilityRepository projectsVisibilities,
    IGenerateProjectVisibilityId projectVisibilityIds) : IHandleCommand<MarkProjectAsVisible>
{
    public void Handle(MarkProjectAsVisible command)
    {
        // The id is generated from both the project and the editor, and the stored record is
        // fetched by that id.
        var visibilityId = projectVisibilityIds.GenerateForProject(command.ProjectId, command.EditorUserId);
        var visibility = projectsVisibilities.GetById(visibilityId);

        
        // A project-and-editor pair with no stored record gets a new one, so the command works
        // even if the project was never hidden.
        visibility ??= new ProjectVisibility(visibilityId, command.ProjectId, command.EditorUserId);
        visibility.MarkAsVisible();
        
        projectsVisibilities.Save(visibility, command);
    }
}
