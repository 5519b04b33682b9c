/*
 * Hides a project for one user by loading or creating that user's visibility record for the
 * project, marking it hidden and saving it.
 */
using TaskManager.Common;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

public class HideProject : Command
{
    public Id<Domain.Projects.Project> ProjectId { get; set; } = null!;
    public Id<User> EditorUserId { get; set; } = null!;
}

public class HideProjectHandler(
    IProjectVisibilityRepository projectsVisibilities,
    IGenerateProjectVisibilityId projectVisibilityIds) :
    IHandleCommand<HideProject>
{
    public void Handle(HideProject command)
    {
        // The id is generated from both the project and the editor, and the record is looked up by
        // it.
        var visibilityId = projectVisibilityIds.GenerateForProject(command.ProjectId, command.EditorUserId);
        var visibility = projectsVisibilities.GetById(visibilityId);

        
        // When nothing is stored yet, a fresh record is created so that hiding also works the
        // first time.
        visibility ??= new ProjectVisibility(visibilityId, command.ProjectId, command.EditorUserId);
        visibility.Hide();
        
        projectsVisibilities.Save(visibility, command);
    }
}
