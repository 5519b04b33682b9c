/*
 * Makes project ids through the user-scoped ordered base: the owner's user id, a colon, then the
 * next number from the injected generator.
 */
using TaskManager.Application;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Projects;

namespace TaskManager.Infrastructure.IdGeneration;

public class ProjectIdGenerator : UserScopedOrderedIdGenerator<Project>, IGenerateProjectId
{
    public ProjectIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) : base(owner, idGenerator)
    {
    }
}
