/*
 * Adds listing all cycles to the event-sourced Cycle repository.
 */
using System.Collections.Generic;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Issues;
public interface ICyclesRepository
  : IEventSourcedEntityRepository<Cycle>
{
  IEnumerable<Cycle> GetAll();
}
