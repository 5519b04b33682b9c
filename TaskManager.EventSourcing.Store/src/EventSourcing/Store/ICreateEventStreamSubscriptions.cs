/*
 * Creates the subscriptions object for an entity type inside a database transaction, with or
 * without an events stream scope.
 */
using System.Data;
using TaskManager.EventSourcing.StreamsSubscriptions;

namespace TaskManager.EventSourcing.Store;

public interface ICreateEventStreamSubscriptions
{
	IEventStreamSubscriptions Create(
		IDbTransaction transaction,
		Type entityType,
		IEventsStreamScope streamScope
	);

	IEventStreamSubscriptions Create(
		IDbTransaction transaction,
		Type entityType
	);
}
