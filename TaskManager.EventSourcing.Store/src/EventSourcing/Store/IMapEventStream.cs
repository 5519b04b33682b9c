/*
 * Describes how one stream is stored: its name and type, table names with read hints, translation
 * between stored discriminator strings and types, id parsing and scope requirements. The generic
 * form ties the contract to aggregate type T.
 */
using TaskManager.Common;

namespace TaskManager.EventSourcing.Store;

public interface IMapEventStream
{
	string StreamName { get; }
	Type StreamType { get; }
	string? EventsTableName { get; }
	string? StreamTableName { get; }
	bool HasDerivedTypesMapped { get; }
	string EventsTableReadQueryHint { get; }
	string StreamTableReadQueryHint { get; }
	string GetStreamDiscriminatorValue(Type streamHeadStreamType);
	Type GetStreamTypeByDiscriminatorValue(string value);
	IIdentityEntity CreateStreamId(string value);
	bool RequiresScope { get; }
	bool IsScopeSupported(IEventsStreamScope eventsStreamScope);
}

/// <summary>
/// Storage contract for the stream of the aggregate type T.
/// </summary>
public interface IMapEventStream<T> : IMapEventStream
{
}
