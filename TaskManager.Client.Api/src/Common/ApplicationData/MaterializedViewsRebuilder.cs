/*
 * Rebuilds one user's materialized views from the event store. Rebuild first deletes every row
 * that belongs to the scope user in each user-scoped view table. It then loads all events of every
 * mapped stream type in parallel. Next it replays them one stream type at a time through a fresh
 * observers registry, in the order the ping-phase comparer sets. Last, it records the rebuild as a
 * state change and commits it. All three steps share the sorted mapper list, the connection and
 * the scope user.
 */
using Dapper;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Repositories;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.StateChanges;
using TaskManager.Infrastructure.Views;
using TaskManager.Infrastructure.Views.Snapshots;
using System.Collections.Concurrent;
using System.Data;
using static Dapper.SqlMapper;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace TaskManager.Client.Api.Common.ApplicationData
{
    
    public class MaterializedViewsRebuilder
    {
        /// <summary>
        /// Options object whose UseOnlyCache is always false; it is set in the constructor and
        /// cannot change afterwards.
        /// </summary>
        internal class LookupInDbOptions : IViewRepositoryOptions
        {
            public LookupInDbOptions()
            {
                UseOnlyCache = false;
            }

            public bool UseOnlyCache { get; }
        }

        private readonly IDbConnection _connection;
        private readonly IMaterializedViewsContextModel _contextModel;
        private readonly IEnumerable<IMapEventStream> _eventStreamsMappers;
        private readonly ICreateMaterializedViewsRebuilderDomainEventsObserversRegistry _domainEventsObserversFactory;
        private readonly UserProfile _scopeUser;
        private readonly StateChangesLog _stateChangesLog;
        private readonly ICreateEventsStream _eventStreamFactory;
        private readonly ICreateEventsUpcaster _eventsUpcasterFactory;

        /// <summary>
        /// Descriptor passed to AcceptChanges so the committed view changes carry the correlation
        /// token of the views-rebuild state change.
        /// </summary>
        private class MaterializedViewsRebuildChangeDescriptor : IStateChangeDescriptor
        {
            public required IStateChangeCorrelationToken CorrelationToken { get; init; }
        }

        /// <summary>
        /// Order does matter here, some operations like process managers can update views in different streams,
        /// and we want to avoid null reference exceptions during rebuild, thus we need to apply core domain changes first,
        /// so read models won't be updated by events from other streams before processing original create events
        /// 
        /// We're sorting all known event sources stream mappers via the same comparer as Ping phase is doing to achieve that
        /// </summary>
        private IEnumerable<IMapEventStream> Sort(IEnumerable<IMapEventStream> eventStreamMappers)
        {
            // ToList runs the sort once, so the parallel load and the sequential replay both
            // enumerate the same fixed order instead of sorting again on each pass.
            return eventStreamMappers.OrderBy(x => x, PingStreamMappersOrder.Comparer).ToList();
        }
        public MaterializedViewsRebuilder(IDbConnection connection,
            IMaterializedViewsContextModel contextModel,
            IEnumerable<IMapEventStream> eventStreamsMappers,
            ICreateMaterializedViewsRebuilderDomainEventsObserversRegistry domainEventsObserversFactory,
            ICreateEventsStream eventStreamFactory,
            ICreateEventsUpcaster eventsUpcasterFactory,
            ILoggerFactory loggerFactory,
            UserProfile scopeUser,
            StateChangesLog stateChangesLog)
        {
            _connection = connection;
            _contextModel = contextModel;
            _domainEventsObserversFactory = domainEventsObserversFactory;
            _scopeUser = scopeUser;
            _stateChangesLog = stateChangesLog;
            _eventStreamFactory = eventStreamFactory;
            _eventsUpcasterFactory = eventsUpcasterFactory;
            _eventStreamsMappers = Sort(eventStreamsMappers);

            _logger = loggerFactory.CreateLogger("MaterializedViews.Builder");
        }

        /// <summary>
        /// Deletion comes first so the replay starts from empty user-scoped tables.
        /// ResetRebuildViews is reached only if deletion, loading and replay all return without
        /// throwing.
        /// </summary>
        public void Rebuild()
        {
            DeleteAllUserViews();

            var allEvents = GetEventsFromEveryUserStream();

            ApplyEventsToViewsObservers(allEvents);

            _scopeUser.ResetRebuildViews();
        }

        private void ApplyEventsToViewsObservers(IDictionary<Type, IEnumerable<IEvent>> allEvents)
        {
            using (var observers = _domainEventsObserversFactory.Create())
            {
                // use normal domain event observers to populate

                foreach (var mapper in _eventStreamsMappers)
                {
                    // If applying one stream type's events throws, a warning is logged and that
                    // stream type is skipped. Later stream types still replay, but the skipped
                    // type's events are missing from the rebuilt views.
                    try
                    {
                        var events = allEvents[mapper.StreamType];
                        observers.Apply(events, EventOrigin.History);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Error while applying events to views observers");
                    }
                }

                // The change is recorded before AcceptChanges because the descriptor needs its
                // token. It is marked finished only after AcceptChanges returns, so if
                // AcceptChanges throws, the change stays unfinished.
                var materializedViewsRebuildChangeCorrelationToken = _stateChangesLog.RecordChangeForUser(_scopeUser.UserId, "views-rebuild");

                observers.AcceptChanges(new MaterializedViewsRebuildChangeDescriptor()
                {
                    CorrelationToken = materializedViewsRebuildChangeCorrelationToken
                });

                _stateChangesLog.MarkChangeFinished(_scopeUser.UserId, materializedViewsRebuildChangeCorrelationToken);
            }
        }
        /// <summary>
        /// Starts one long-running task per mapper; for example, three mappers give three tasks.
        /// Each task loads and upcasts every stream of its type, and the method blocks until all
        /// tasks finish. If any task throws, WaitAll raises an AggregateException and nothing is
        /// returned.
        /// </summary>
        private ConcurrentDictionary<Type,IEnumerable<IEvent>> GetEventsFromEveryUserStream()
        {

            var allEvents = new ConcurrentDictionary<Type, IEnumerable<IEvent>>();

            var mappersArray = _eventStreamsMappers.ToArray();
            Task[] tasks = new Task[mappersArray.Length];

            for (int i = 0; i < mappersArray.Length; i++)
            {
                // Declared inside the loop body so each lambda captures its own mapper rather than
                // the shared loop index.
                var mapper = mappersArray[i];

                tasks[i] = Task.Factory.StartNew(() =>
                {
                    var stream = _eventStreamFactory.Create(mapper.StreamType);
                    var upcaster = _eventsUpcasterFactory.Create(mapper.StreamType);

                    // Blocks the task on the async load. LongRunning hints the scheduler to give
                    // each task its own thread, so these waits don't tie up pool threads.
                    var allStreamsEvents = stream.GetAllStreamsEvents().Result;

                    var events = allStreamsEvents.FlattenEvents(upcaster);
                    // The dictionary is concurrent because tasks add to it at the same time. If
                    // two mappers share a StreamType, TryAdd keeps whichever finishes first, and
                    // the replay applies that one event set for both mappers.
                    allEvents.TryAdd(mapper.StreamType, events);
                },TaskCreationOptions.LongRunning);
            }

            Task.WaitAll(tasks);

            return allEvents;
        }

        /// <summary>
        /// Static cache of delete statements, built from the model on the first call and reused by
        /// every instance in the process.
        /// </summary>
        private static IEnumerable<string> DeleteUserScopedViewsQueries;
        private readonly ILogger _logger;
        /// <summary>
        /// Deletes only the scope user's rows, one statement per user-scoped view table, all
        /// sharing a single userId parameter.
        /// </summary>
        private void DeleteAllUserViews()
        {
            if (DeleteUserScopedViewsQueries == null)
            {
                string userIdPropertyName = nameof(IUserScopedView.OwnerUserId);
                var queryForEachEntity = new List<string>();

                foreach (var entity in _contextModel.GetEntitiesModel().GetEntityTypes())
                {
                    // Every user-scoped view is deleted, since the replay fills them all again;
                    // other tables survive a rebuild.
                    if (typeof(IUserScopedView).IsAssignableFrom(entity.ClrType))
                    {
                        // First throws if a user-scoped entity has no property whose CLR name is
                        // OwnerUserId.
                        var ownerIdProperty = entity.GetProperties().First(property => property.PropertyInfo.Name == userIdPropertyName);

                        var schemaName = entity.GetSchema();
                        // Example: schema views and table Tasks give views.Tasks; with an empty or
                        // null schema only Tasks is used.
                        var tableName = string.IsNullOrEmpty(schemaName) ? entity.GetTableName() : schemaName + "." + entity.GetTableName();
                        var ownerIdColumn = ownerIdProperty.GetColumnName();

                        queryForEachEntity.Add($"delete from {tableName} where {ownerIdColumn} = @userId");
                    }
                }

                // Assigned only after the whole list is built, so if building throws, the cache
                // stays null and the next call builds it again.
                DeleteUserScopedViewsQueries = queryForEachEntity;
            }

            var parameters = new DynamicParameters(new { userId = _scopeUser.UserId.Value });
            foreach (var rawDeleteQuery in DeleteUserScopedViewsQueries)
            {
                _connection.Execute(rawDeleteQuery, parameters);
            }
        }
    }
}
