/*
 * Holds the stream mappers and looks them up by stream name, ignoring case, or by stream type.
 * Both static factories go through the private constructor, where a later mapper with the same
 * name or type replaces the earlier one in the lookups.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Reflection;
using TaskManager.Common;

namespace TaskManager.EventSourcing.Store;

public class EventStreamMappersRegistry : IEventStreamMappersRegistry
{
	readonly ReadOnlyCollection<IMapEventStream> _mappers;

	readonly ConcurrentDictionary<string, IMapEventStream> _streamMappers =
		new(StringComparer.OrdinalIgnoreCase);

	readonly ConcurrentDictionary<Type, IMapEventStream> _streamMappersByType =
		new();

	EventStreamMappersRegistry(IEnumerable<IMapEventStream> mappers)
	{
		var tempMappers = new List<IMapEventStream>();

		foreach (var mapper in mappers)
		{
			_streamMappers.AddOrUpdate(
				mapper.StreamName,
				key => mapper,
				updateValueFactory: (key, oldValue) => mapper
			);

			_streamMappersByType.AddOrUpdate(
				mapper.StreamType,
				key => mapper,
				updateValueFactory: (key, oldValue) => mapper
			);

			// The list keeps one mapper per stream type in arrival order; a replacement drops the
			// old entry and goes to the end.
			var oldTempMapper = tempMappers.FirstOrDefault(x =>
				x.StreamType == mapper.StreamType
			);

			if (oldTempMapper != null)
			{
				tempMappers.Remove(oldTempMapper);
			}

			tempMappers.Add(mapper);
		}

		_mappers = tempMappers.AsReadOnly();
	}

	public IMapEventStream? GetByName(string name)
	{
		// Returns null when the name is unknown.
		_ = _streamMappers.TryGetValue(name, out var result);
		return result!;
	}

	public IMapEventStream? GetByEntityType(Type type)
	{
		_ = _streamMappersByType.TryGetValue(type, out var result);
		return result!;
	}

	public IMapEventStream? GetByType<T>()
		where T : IAggregateRoot
	{
		return GetByEntityType(typeof(T));
	}

	public IReadOnlyCollection<IMapEventStream> GetAll() => _mappers;

	public static IEventStreamMappersRegistry InitializeFromAssembly(Assembly assembly)
	{
		// Only concrete classes implementing IMapEventStream are created, each through its
		// parameterless constructor; Activator.CreateInstance throws if a type lacks one.
		var types = assembly.GetTypes()
			.Where(x => !x.IsAbstract && x.IsClass &&
			            typeof(IMapEventStream).IsAssignableFrom(x))
			.ToList();

		var mappers = new List<IMapEventStream>(types.Count());

		foreach (var type in types)
		{
			mappers.Add((IMapEventStream)Activator.CreateInstance(type)!);
		}

		return new EventStreamMappersRegistry(mappers);
	}

	public static IEventStreamMappersRegistry Create(IEnumerable<IMapEventStream> mappers) =>
		new EventStreamMappersRegistry(mappers);
}
