/*
 * Declares a generator of project visibility identifiers, produced from a project identifier and
 * its owner user's identifier.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Projects {
    public interface IGenerateProjectVisibilityId : IGenerateEntityIdentifier {
        Id<ProjectVisibility> GenerateForProject(Id<Project> projectId, Id<User> ownerUserId);
    }
}
