/*
 * Contracts for reading and appending an entity's event stream. Reads return a version, the events
 * and the stream's type, and most operations come in pairs with and without an IDbTransaction, so
 * a caller can run them inside its own transaction. IEventsStream<TEntity> adds appends that take
 * the entity itself instead of an id and type discriminator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.EventSourcing
{
    public interface IEventsStream
    {
        int GetStreamVersion(IIdentityEntity entityId);

        int GetStreamVersion(IDbTransaction transaction, IIdentityEntity entityId);

        Task<(int version, IReadOnlyCollection<IEvent> events, Type streamType)> GetAll(IDbTransaction dbTransaction, IIdentityEntity entityId);

        Task<(int version, IReadOnlyCollection<IEvent> events, Type streamType)> GetAll(IIdentityEntity entityId);

        Task<(int version, IReadOnlyCollection<IEvent> events, Type streamType)> GetAllEvents(IIdentityEntity entityId);

        Task<IReadOnlyCollection<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>> GetAllStreams();

        Task<IReadOnlyCollection<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>> GetAllStreamsEvents();

        Task<IReadOnlyCollection<(int version, IReadOnlyCollection<IEvent> events, Type streamType)>> GetAllStreamsEvents(IDbConnection dbConnection, IDbTransaction dbTransaction);

	    /// <summary>
	    /// Both the version before and the version after the change are passed, along with an
	    /// optional committed version and the id of the command that produced the events.
	    /// </summary>
	    Task Append(IIdentityEntity entityId, string typeDiscriminator, IEnumerable<IEvent> events, int unmutatedVersion, int mutatedVersion, int? committedVersion, long commandId);

        Task Append(IDbTransaction transaction, IIdentityEntity entityId, string typeDiscriminator, IEnumerable<IEvent> events, int unmutatedVersion, int mutatedVersion, int? committedVersion, long commandId);

        Task Remove(IIdentityEntity key);
    }

    public interface IEventsStreamScope
    {
        string ScopeValue { get; }
    }

    /// <summary>
    /// The self-referencing constraint makes TEntity its own id type, so its stream is keyed by
    /// Id&lt;TEntity&gt;.
    /// </summary>
    public interface IEventsStream<TEntity> : IEventsStream
        where TEntity : IEventSourcedEntity<TEntity>
    {
        Task Append(IEventSourcedEntity<TEntity> entity, IEnumerable<IEvent> events, int unmutatedVersion, int mutatedVersion, long commandId);

        Task Append(IDbTransaction transaction, IEventSourcedEntity<TEntity> entity, IEnumerable<IEvent> events, int unmutatedVersion, int mutatedVersion, long commandId);

        /// <summary>
        /// Appends the entity's mutating events for the command; a null transaction opens one of its own.
        /// </summary>
        Task Append(IDbTransaction transaction, IEventSourcedEntity<TEntity> entity, ICommand command);
    }
}
