/*
 * Declares the repository base: an untyped GetById taking an identity, and a typed variant that
 * hides it with a typed GetById and adds saving an entity together with its command.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
namespace TaskManager.Application;
public interface IEventSourcedEntityRepository<T> : IEventSourcedEntityRepository
  where T : IEventSourcedEntity
{
  new T GetById(Id<T> id);
  void Save(T entity, ICommand command);
}
public interface IEventSourcedEntityRepository
{
  IEventSourcedEntity GetById(IIdentityEntity id);
}
