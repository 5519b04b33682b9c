/*
 * Repository of ProjectVisibility entities; it adds nothing to the generic event-sourced
 * repository contract.
 */
using TaskManager.Domain.Projects;
namespace TaskManager.Application.Projects;
public interface IProjectVisibilityRepository
  : IEventSourcedEntityRepository<ProjectVisibility>
{
}
