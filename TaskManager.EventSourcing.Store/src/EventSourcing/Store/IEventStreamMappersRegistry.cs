/*
 * Lookup contract for stream mappers by name, entity type or aggregate root type, plus a full
 * listing.
 */
using TaskManager.Common;

namespace TaskManager.EventSourcing.Store;

public interface IEventStreamMappersRegistry
{
	IMapEventStream? GetByName(string name);
	IMapEventStream? GetByEntityType(Type type);
	IMapEventStream? GetByType<T>() where T : IAggregateRoot;
	IReadOnlyCollection<IMapEventStream> GetAll();
}
