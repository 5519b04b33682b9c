/*
 * Merges fetched remote event streams into the local event store, then replays the collected
 * events to domain observers. Execute stops early without credentials or when the applicability
 * validator rejects the changes. Otherwise it opens one database transaction and walks the stream
 * mappers in the order fixed by the constructor. It appends a remote stream's events only while
 * the local version still equals the version the remote data was computed against. The transaction
 * is committed before ApplyRemoteEvents hands the events to a fresh observers registry, so a
 * failure there leaves the appended events stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using IEvent = TaskManager.EventSourcing.IEvent;
using IStreamData = TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.IStreamData;
using IStreamMapper = TaskManager.EventSourcing.Store.IMapEventStream;
using EventsStreamExtensions = TaskManager.Infrastructure.Repositories.EventsStreamExtensions;
using IUpcastEvents = TaskManager.EventSourcing.IUpcastEvents;
using System.Diagnostics;
using TaskManager.EventSourcing.Store;
using TaskManager.Domain;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Events;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Repositories;
using TaskManager.Application;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using RemoteStreams = TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;
using IsReadOnlyAttribute = System.Runtime.CompilerServices.IsReadOnlyAttribute;
using System.Data;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;

public class MergeRemoteChangesPhase : IMergeRemoteChangesPhase
{
    private readonly ILogger _logger;
    private readonly UserProfile _profile;
    private readonly ICheckRemoteChangesApplicability _remoteChangesApplicabilityValidator;
    private readonly IDbConnectionFactory _dbConnectionFactory;
    private readonly ICreateMergeRemoteChangesDomainEventsObserversRegistry _domainEventsObserversFactory;
    /// <summary>
    /// Held already sorted and materialised, so every Execute call appends and collects stream
    /// types in the same order.
    /// </summary>
    private readonly IEnumerable<IStreamMapper> _eventStreamMappers;
    private readonly ICreateEventsStream _localEventStreamFactory;
    private readonly ICreateEventsUpcaster _eventsUpcasterFactory;

    public MergeRemoteChangesPhase(ICreateMergeRemoteChangesPhaseLogger loggerFactory, ICreateMergeRemoteChangesDomainEventsObserversRegistry domainEventsObserversFactory, IEnumerable<IStreamMapper> eventStreamMappers, ICreateEventsStream localEventStreamFactory, UserProfile profile, ICheckRemoteChangesApplicability remoteChangesApplicabilityValidator, IDbConnectionFactory dbConnectionFactory, ICreateEventsUpcaster eventsUpcasterFactory)
    {
       _logger = loggerFactory.Create();
       _domainEventsObserversFactory = domainEventsObserversFactory;
       // Sorting once here lets Execute iterate a stable list instead of re-sorting the injected
       // sequence on each run.
       _eventStreamMappers = Sort(eventStreamMappers);
       _profile = profile;
       _remoteChangesApplicabilityValidator = remoteChangesApplicabilityValidator;
       _dbConnectionFactory = dbConnectionFactory;
       _eventsUpcasterFactory = eventsUpcasterFactory;
       _localEventStreamFactory = localEventStreamFactory;
   }

   private IEnumerable<IStreamMapper> Sort(IEnumerable<IStreamMapper> eventStreamMappers)
   {
       // ToList forces the OrderBy to run now, so the comparer is evaluated once rather than on
       // every enumeration.
       return eventStreamMappers
           .OrderBy(x => x, PingStreamMappersOrder.Comparer)
           .ToList();
   }
    
   /// <summary>
   /// Returns Failed, Cancelled or Success carrying the same remoteChanges; cancellation is checked
   /// before each remote stream and after each stream type, and both checks roll back the
   /// transaction.
   /// </summary>
   public PhaseResult<StreamTypesRemoteChanges> Execute(StreamTypesRemoteChanges remoteChanges,
       StateSynchronizationContext context)
   {
       // The null-conditional comparison treats a null profile the same as one without
       // credentials: both stop here before any database work.
       if (_profile?.HasCredentials != true)
       {
           Log.UserLoggedOut(_logger);
           return Failed();
       }

       if (!_remoteChangesApplicabilityValidator.EnsureChangesAreApplicable(remoteChanges))
       {
           Log.RemoteChangesNotApplicable(_logger);
           return Failed();
       }

       // Collects the events later handed to observers; depending on the flag below it holds
       // either just the appended remote events or every stored event of each stream type.
       var remoteEvents = new List<IEvent>();
       // True only when the profile is not initialized and the remote changes carry no initial
       // changes; in that case the full local contents of every stream type are reloaded and
       // replayed, rather than only the newly appended events.
       var isProfileInitialized = !_profile.IsInitialized && !remoteChanges.HasInitialChanges;
       // Disposed when Execute returns on any path, so the observed scope covers the whole merge,
       // including the observer replay after commit.
       using var observer = MergeRemoteChangesEventsSource.Instance.Observe("userId", _profile.UserId);
       using IDbConnection connection = _dbConnectionFactory.Create();

       // The factory may hand back an already open connection; opening it again would throw, so
       // Open is called only when needed.
       if (connection.State != ConnectionState.Open)
       {
           connection.Open();
       }

       // One transaction spans all stream types, so a rollback on cancellation or on an
       // uninitialized-profile failure discards appends made for earlier mappers too.
       using var transaction = connection.BeginTransaction();
       Log.MergeRemoteChangesStarted(_logger);

       foreach (var mapper in _eventStreamMappers)
       {
           // A null result means this stream type has no entry in the fetched changes.
           var summaryData = remoteChanges.GetByStreamType(mapper.StreamType);

           IEventsStream eventsStore = _localEventStreamFactory.Create(mapper.StreamType);
           var noRemoteChanges = summaryData == null;
           var streamsUpToDate = summaryData?.FetchStatus == RemoteStreams.StreamHeadsFetchStatus.UpToDate;

           // A type with nothing to merge still contributes its stored events when the flag is
           // set, so the replay covers every stream type and not only the changed ones.
           if (noRemoteChanges || streamsUpToDate)
           {
               if (isProfileInitialized)
               {
                   var upcastEvents = _eventsUpcasterFactory.Create(mapper.StreamType);
                   // Result blocks until the read completes; the read uses the same connection and
                   // transaction so it sees this transaction's state.
                   remoteEvents.AddRange(eventsStore
                       .GetAllStreamsEvents(connection, transaction).Result
                       .FlattenEvents(upcastEvents)
                   );
               }
               if (noRemoteChanges)
               {
                   Log.NoRemoteChanges(_logger, mapper);
               }
               else if (streamsUpToDate)
               {
                   Log.StreamsUpToDate(_logger, mapper);
               }
               continue;
           }

           try
           {
               // The scope attaches StreamName to every log entry written while this stream type
               // is merged.
               using (_logger.BeginScope(new { mapper.StreamName }))
               {
                   foreach (var remote in summaryData.Data)
                   {
                       if (context.IsCancellationRequested)
                       {
                           transaction.Rollback();
                           return Cancelled();
                       }

                       // Streams whose fetch failed or returned no events are skipped without
                       // touching the store.
                       if (remote.EventsData.FetchedSuccessfully && remote.EventsData.HasAnyEvents)
                       {
                           var remoteEvents_ = remote.EventsData.Events;
                           var streamKey = remote.StreamKey;
                           // Read inside the transaction so the comparison reflects the latest
                           // committed local state plus earlier appends in this run.
                           var currentVersion = eventsStore.GetStreamVersion(transaction, streamKey);
                           // If the local stream changed after the remote data was computed, for
                           // example local version 7 against a considered version of 6, appending
                           // would stack remote events on an unexpected base; only this stream is
                           // skipped and the loop goes on.
                           if (currentVersion != remote.ConsideredLocalVersion)
                           {
                               Log.StreamLocalVersionChanged(_logger, mapper, currentVersion, remote);
                               continue;
                           }
                           var discriminatorValue = mapper.GetStreamDiscriminatorValue(remote.StreamType)!;
                           // currentVersion is passed as the expected local version; Wait blocks
                           // until the append finishes and surfaces its failure, which the catch
                           // below handles.
                           eventsStore.Append(transaction, streamKey, discriminatorValue, remoteEvents_, currentVersion, remote.RemoteVersion, remote.RemoteVersion, 0).Wait();
                           Log.RemoteEventsAppended(_logger, mapper, remote.StreamKey, remoteEvents_);
                           // Without the flag only the events just appended are replayed; with it
                           // they are picked up by the full reload below, which avoids adding them
                           // twice.
                           if (!isProfileInitialized)
                           {
                               remoteEvents.AddRange(remoteEvents_);
                           }
                       }
                   }

                   // Runs after this type's appends, so the reloaded events include the ones just
                   // written.
                   if (isProfileInitialized)
                   {
                       var upcastEvents = _eventsUpcasterFactory.Create(mapper.StreamType);
                       remoteEvents.AddRange(eventsStore
                           .GetAllStreamsEvents(connection, transaction).Result
                           .FlattenEvents(upcastEvents)
                       );
                   }
               }

               Log.RemoteEventsAccepted(_logger, mapper);
           }
           catch (Exception e)
           {
               Log.MergeFailed(_logger, e);
               _logger.LogError(e, "Error while merging remote changes");
               // For an initialized profile the error is only logged; the loop moves on to the
               // next stream type and the final Commit still runs.
               if (!_profile.IsInitialized)
               {
                   transaction.Rollback();
                   _logger.LogError(e, "Uninitialized profile, rollback events transaction");
                   return Failed();
               }
           }
           if (context.IsCancellationRequested)
           {
               transaction.Rollback();
               return Cancelled();
           }
       }
       // Committed before observers run, so events already stored stay stored even if applying
       // them fails.
       transaction.Commit();

       // A false result returns Failed for any profile state, although the appends are already
       // committed.
       if (!ApplyRemoteEvents(context, remoteEvents))
       {
           _logger.LogError("Applying events to observers failed for uninitialized profile");
           return Failed();
       }

       return PhaseResult.Success(remoteChanges);
   }

   /// <summary>
   /// Creates a registry per call and disposes it on return; events are applied with Remote origin,
   /// then AcceptChanges receives the synchronization context as the change descriptor.
   /// </summary>
   private bool ApplyRemoteEvents(IStateChangeDescriptor changeDescriptor, IReadOnlyCollection<IEvent> events)
   {
       Log.ApplyEvents(_logger);
       using var observersRegistry = _domainEventsObserversFactory.Create();
       try
       {
           observersRegistry.Apply(events, EventOrigin.Remote);

           observersRegistry.AcceptChanges(changeDescriptor);
           Log.ApplyEventsSuccessful(_logger);
       }
       catch (Exception e)
       {
           Log.ApplyEventsFailed(_logger, e);
           return false;
       }

       return true;
   }

   private PhaseResult<StreamTypesRemoteChanges> Failed()
   {
       return PhaseResult.Failed<StreamTypesRemoteChanges>();
   }

   private PhaseResult<StreamTypesRemoteChanges> Cancelled()
   {
       return PhaseResult.Cancelled<StreamTypesRemoteChanges>();
   }

   /// <summary>
   /// Activator needs a public constructor on type accepting the events and the version; otherwise
   /// CreateInstance throws before the cast.
   /// </summary>
   private IEventSourcedEntity BuildEntity(Type type, IEnumerable<IEvent> events, int version)
   {
       return (IEventSourcedEntity)Activator.CreateInstance(type, events, version);
   }
   
   /// <summary>
   /// LoggerMessage.Define builds each delegate once, so logging does not re-parse templates; every
   /// entry uses event id 0 and tells entries apart by the name.
   /// </summary>
   private static class Log
   {
       private static readonly Action<ILogger, Exception> _userLoggedOutMessage = LoggerMessage.Define(
           LogLevel.Debug,
           new EventId(0, nameof(UserLoggedOut)),
           "User logged out, returning"
       );
       public static void UserLoggedOut(ILogger logger) => _userLoggedOutMessage(logger, null);
       private static readonly Action<ILogger, Exception> _remoteChangesNotApplicableMessage = LoggerMessage.Define(
           LogLevel.Debug,
           new EventId(0, nameof(RemoteChangesNotApplicable)),
           "Remote changes not applicable"
       );
       public static void RemoteChangesNotApplicable(ILogger logger) => _remoteChangesNotApplicableMessage(logger, null);
       private static readonly Action<ILogger, Exception> _mergeRemoteChangesStartedMessage = LoggerMessage.Define(
           LogLevel.Trace,
           new EventId(0, nameof(MergeRemoteChangesStarted)),
           "Merge remote changes started"
       );
       public static void MergeRemoteChangesStarted(ILogger logger) => _mergeRemoteChangesStartedMessage(logger, null);
       private static readonly LogLevel _noRemoteChangesLoggingLevel = LogLevel.Trace;
       private static readonly Action<ILogger, string, Exception> _noRemoteChangesMessage = LoggerMessage.Define<string>(
           _noRemoteChangesLoggingLevel,
           new EventId(0, nameof(NoRemoteChanges)),
           "No remote changes in streams of type {streamType}"
       );
       /// <summary>
       /// The IsEnabled check skips reading the stream type name when Trace is off.
       /// </summary>
       public static void NoRemoteChanges(ILogger logger, TaskManager.EventSourcing.Store.IMapEventStream mapper) { if (logger.IsEnabled(_noRemoteChangesLoggingLevel)) { _noRemoteChangesMessage(logger, mapper.StreamType.Name, null); } }
       private static readonly LogLevel _streamsUpToDateLoggingLevel = LogLevel.Trace;
       private static readonly Action<ILogger, string, Exception> _streamsUpToDateMessage = LoggerMessage.Define<string>(
           _streamsUpToDateLoggingLevel,
           new EventId(0, nameof(StreamsUpToDate)),
           "All streams of type {streamType} are up to date"
       );
       public static void StreamsUpToDate(ILogger logger, TaskManager.EventSourcing.Store.IMapEventStream mapper) { if (logger.IsEnabled(_streamsUpToDateLoggingLevel)) { _streamsUpToDateMessage(logger, mapper.StreamType.Name, null); } }
       private static readonly LogLevel _noRemoteEventsFoundForStreamLoggingLevel = LogLevel.Trace;
       private static readonly Action<ILogger, string, string, Exception> _noRemoteEventsFoundForStreamMessage = LoggerMessage.Define<string, string>(
           _noRemoteEventsFoundForStreamLoggingLevel,
           new EventId(0, nameof(NoRemoteEventsFoundForStream)),
           "No remote events found for stream {streamId} of type {streamType}"
       );

       /// <summary>
       /// The Conditional attribute removes calls to this method unless EXTENDED_LOGGING is defined
       /// where they are compiled.
       /// </summary>
       [Conditional("EXTENDED_LOGGING")]
       public static void NoRemoteEventsFoundForStream(ILogger logger, TaskManager.EventSourcing.Store.IMapEventStream mapper, IStreamData streamData)
       { if (logger.IsEnabled(_noRemoteEventsFoundForStreamLoggingLevel)) { var streamKeyValue = streamData.StreamKey?.ToString(); if (string.IsNullOrEmpty(streamKeyValue)) { streamKeyValue = "--"; } _noRemoteEventsFoundForStreamMessage(logger, streamKeyValue, mapper.StreamType.Name, null); } }
       private static readonly LogLevel _streamLocalVersionChangedLoggingLevel = LogLevel.Warning;
       private static readonly Action<ILogger, string, string, int, int, Exception> _streamLocalVersionChangedMessage = LoggerMessage.Define<string, string, int, int>(
           _streamLocalVersionChangedLoggingLevel,
           new EventId(0, nameof(StreamLocalVersionChanged)),
            "Local version changed, ignoring remote changes in stream {streamHead} of {streamType} [currentLocalVersion={currentLocalVersion},previousLocalVersion={previousLocalVersion}]"
       );
       /// <summary>
       /// unmutatedVersion is the version just read from the store and fills currentLocalVersion;
       /// previousLocalVersion comes from the remote data's ConsideredLocalVersion.
       /// </summary>
       public static void StreamLocalVersionChanged(ILogger logger, TaskManager.EventSourcing.Store.IMapEventStream mapper, in int unmutatedVersion, IStreamData remoteStreamData)
       { if (logger.IsEnabled(_streamLocalVersionChangedLoggingLevel)) { _streamLocalVersionChangedMessage(logger, remoteStreamData.StreamKey.Value, mapper.StreamType.Name, unmutatedVersion, remoteStreamData.ConsideredLocalVersion, null); } }
       private static readonly LogLevel _mergeSummaryLoggingLevel = LogLevel.Debug;
       private static readonly Action<ILogger, int, string, string, Exception> _mergeSummaryMessage = LoggerMessage.Define<int, string, string>(
           _mergeSummaryLoggingLevel,
           new EventId(0, nameof(MergeSummary)),
           "Got {remoteEventsCount} remote events, for stream: [{streamHead}] of type {streamType}"
       );

       /// <summary>
       /// Like the other conditional method, calls vanish unless EXTENDED_LOGGING is defined; Count
       /// enumerates remoteEvents only when Debug logging is enabled.
       /// </summary>
       [Conditional("EXTENDED_LOGGING")]
       public static void MergeSummary(ILogger logger, TaskManager.EventSourcing.Store.IMapEventStream mapper, IIdentityEntity streamId, IEnumerable<IEvent> remoteEvents)
       { if (logger.IsEnabled(_mergeSummaryLoggingLevel)) { _mergeSummaryMessage(logger, remoteEvents.Count(), streamId.Value, mapper.StreamType.Name, null); } }
       private static readonly Action<ILogger, string, Exception> _remoteEventsAcceptedMessage = LoggerMessage.Define<string>(
           LogLevel.Debug,
           new EventId(0, nameof(RemoteEventsAccepted)),
           "Remote events for stream type {streamType} has been accepted"
       );
       public static void RemoteEventsAccepted(ILogger logger, TaskManager.EventSourcing.Store.IMapEventStream mapper) => _remoteEventsAcceptedMessage(logger, mapper.StreamType.Name, null);
       private static readonly LogLevel _remoteEventsAppendedLoggingLevel = LogLevel.Debug;
       private static readonly Action<ILogger, int, string, string, Exception> _remoteEventsAppendedMessage = LoggerMessage.Define<int, string, string>(
           _remoteEventsAppendedLoggingLevel,
           new EventId(0, nameof(RemoteEventsAppended)),
           "{emoteEventsCount} has been appended to stream {streamHead} of type {streamType}"
       );

       /// <summary>
       /// Guarded by IsEnabled so remoteEvents is not enumerated for Count unless Debug logging is
       /// on.
       /// </summary>
       public static void RemoteEventsAppended(ILogger logger, TaskManager.EventSourcing.Store.IMapEventStream mapper, IIdentityEntity streamKey, IEnumerable<IEvent> remoteEvents)
       { if (logger.IsEnabled(_remoteEventsAppendedLoggingLevel)) { _remoteEventsAppendedMessage(logger, remoteEvents.Count(), streamKey.Value, mapper.StreamType.Name, null); } }
       private static readonly Action<ILogger, Exception> _mergeFailedMessage = LoggerMessage.Define(
           LogLevel.Debug,
           new EventId(0, nameof(MergeFailed)),
           "Merge remote events failed"
       );
       /// <summary>
       /// Passes the exception through, so the stack trace is attached at Debug level as well.
       /// </summary>
       public static void MergeFailed(ILogger logger, Exception exc) => _mergeFailedMessage(logger, exc);
       
       private static readonly Action<ILogger, Exception> _applyEventsMessage = LoggerMessage.Define(
           LogLevel.Debug,
           new EventId(0, nameof(ApplyEvents)),
           "Apply remote events started"
       );
       
       public static void ApplyEvents(ILogger logger) => _applyEventsMessage(logger, null);
       
       private static readonly Action<ILogger, Exception> _applyEventsFailedMessage = LoggerMessage.Define(
           LogLevel.Error,
           new EventId(0, nameof(ApplyEventsFailed)),
           "Apply remote events failed"
       );
       public static void ApplyEventsFailed(ILogger logger, Exception exc) => _applyEventsFailedMessage(logger, exc);
       private static readonly Action<ILogger, Exception> _applyEventsSuccessfulMessage = LoggerMessage.Define(
           LogLevel.Debug,
           new EventId(0, nameof(ApplyEventsSuccessful)),
           "Apply remote events finished"
       );
       public static void ApplyEventsSuccessful(ILogger logger) => _applyEventsSuccessfulMessage(logger, null);
   }
}
