/*
 * Repository of Workgroup entities; it adds nothing to the generic event-sourced repository
 * contract.
 */
using TaskManager.Domain.Workgroups;
namespace TaskManager.Application.Workgroups;
public interface IWorkgroupsRepository
  : IEventSourcedEntityRepository<Workgroup>
{
}
