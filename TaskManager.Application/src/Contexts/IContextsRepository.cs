/*
 * Adds listing all contexts to the generic event-sourced repository for Context.
 */
using System.Collections.Generic;
using TaskManager.Domain.Contexts;
namespace TaskManager.Application.Contexts;
public interface IContextsRepository
  : IEventSourcedEntityRepository<Context>
{
  IEnumerable<Context> GetAll();
}
