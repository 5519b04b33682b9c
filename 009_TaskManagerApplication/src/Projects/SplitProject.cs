using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

/// <summary>
/// Command to create a project split off from an existing project, starting from one of that
/// project's issues.
/// </summary>
public class SplitProject : Command
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<Project> SourceProjectId { get; protected set; }
    public Id<Issue> SplitFromIssueId { get; protected set; }
    public Id<User> CreatorId { get; protected set; }

    /// <summary>
    /// Parameterless constructor for building the command without arguments; properties are then
    /// set only within the type or subclasses.
    /// </summary>
    protected SplitProject()
    {
    }

    public SplitProject(
        Id<Project> projectId,
        Id<Project> sourceProjectId,
        Id<Issue> splitFromIssueId,
        Id<User> creatorId)
    {
        ProjectId = projectId;
        SourceProjectId = sourceProjectId;
        SplitFromIssueId = splitFromIssueId;
        CreatorId = creatorId;
    }
}
