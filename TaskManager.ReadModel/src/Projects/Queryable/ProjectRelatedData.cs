using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Projects.Queryable;

/// <summary>
/// The owner's project row of an issue.
/// </summary>
public class ProjectRelatedData
{
    public ProjectDetailsView ProjectData { get; set; } = null!;
}
