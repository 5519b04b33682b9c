/*
 * Declares a factory returning the untyped event-sourced repository for a given entity type.
 */
namespace TaskManager.Application;
public interface ICreateEventSourcedEntityRepository
{
  IEventSourcedEntityRepository Create(Type entityType);
}
