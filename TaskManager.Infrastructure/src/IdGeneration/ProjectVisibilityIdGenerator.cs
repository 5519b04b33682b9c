/*
 * Builds a project visibility id as 'pv:', then the project's Value, a colon and the owner's
 * Value; here the tag leads rather than trails.
 */
using TaskManager.Common;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.IdGeneration;

public class ProjectVisibilityIdGenerator : IGenerateProjectVisibilityId
{
    public Id<ProjectVisibility> GenerateForProject(Id<Project> projectId, Id<User> ownerUserId)
    {
        return "pv:" + projectId.Value + ":" + ownerUserId.Value;
    }
}
