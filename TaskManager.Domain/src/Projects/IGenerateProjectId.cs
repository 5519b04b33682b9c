using TaskManager.Common;

namespace TaskManager.Domain.Projects;

/// <summary>
/// Gives the id of a new Project; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateProjectId : IGenerateEntityIdentifier
{
    public Id<Project> GenerateNext();
}
