/*
 * Removes local event streams that the remote heads report as removed, one stream type at a time.
 * Execute first requires a profile with credentials and synchronization enabled. Then, inside a
 * timing observation for the user, it creates one observers registry for the whole run and passes
 * it through every mapper. For each removed head, the local events are read, upcast and reverted
 * through that registry before the stream itself is removed. A failure within one stream type is
 * logged and the next type is processed; the registry's changes are accepted once at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;

/// <summary>
/// Works only from what StreamTypesRemoteChanges carries; this class makes no remote calls itself.
/// </summary>
public class DeleteUnobtainableStreamsPhase : IDeleteUnobtainableStreamsPhase
{
    private readonly ICreateDeleteDomainEventsObserversRegistry _domainEventsObserversFactory;
    /// <summary>
    /// Each mapper supplies the StreamType used for lookup, store and upcaster creation, and the
    /// StreamName used as the logging scope.
    /// </summary>
    private readonly IEnumerable<IMapEventStream> _eventStreamMappers;
    private readonly UserProfile _profile;
    private readonly ILogger _logger;
    private readonly ICreateEventsStream _localEventStreamFactory;
    private readonly ICreateEventsUpcaster _eventsUpcasterFactory;

    public DeleteUnobtainableStreamsPhase(
        ICreateDeleteUnobtainableStreamsPhaseLogger loggerFactory,
        ICreateDeleteDomainEventsObserversRegistry domainEventsObserversFactory,
        IEnumerable<IMapEventStream> eventStreamMappers,
        ICreateEventsStream localEventStreamFactory,
        ICreateEventsUpcaster upcasterFactory,
        UserProfile profile)
    {
        _logger = loggerFactory.Create();
        _domainEventsObserversFactory = domainEventsObserversFactory;
        _eventStreamMappers = eventStreamMappers;
        _profile = profile;
        _localEventStreamFactory = localEventStreamFactory;
        _eventsUpcasterFactory = upcasterFactory;
    }

    /// <summary>
    /// Returns Failed without touching any stream when the profile lacks credentials or has
    /// synchronization off. Otherwise it returns Success unless an exception escapes the per-type
    /// handling, for example from AcceptChanges; failures inside a stream type are only logged.
    /// </summary>
    public PhaseResult Execute(StreamTypesRemoteChanges remoteStreamsHeads, StateSynchronizationContext context)
    {
        // A null profile compares as null rather than true, so it takes this branch as well.
        if (_profile?.HasCredentials != true)
        {
            Log.UserLoggedOut(_logger);
            return PhaseResult.Failed();
        }
            
        // This is checked only after credentials, so a logged-out user is reported as logged out
        // even when synchronization is also off.
        if(_profile?.HasSynchronizationEnabled != true)
        {
            Log.SynchronizationDisabled(_logger, _profile?.UserId);
            return PhaseResult.Failed();
        }

        // The observation, tagged with the user id, spans registry creation, every stream type and
        // AcceptChanges.
        using (DeleteUnobtainableStreamsEventsSource.Instance.Observe("userId", _profile.UserId))
        {
            // One registry collects the reverts from all stream types so that a single
            // AcceptChanges call below commits them together.
            using (var domainEventsObserversRegistry = _domainEventsObserversFactory.Create())
            {
                foreach (var mapper in _eventStreamMappers)
                {
                    // The try is per mapper: an exception from one stream type, even one thrown
                    // partway through its removed streams, skips only the rest of that type.
                    try
                    {
                        Log.RemoveUnobtainableStreamsStarted(_logger, mapper);
                        using (_logger.BeginScope(mapper.StreamName))
                        {
                            // A null result is treated as no remote data for this stream type and
                            // skips it.
                            var remoteHeads = remoteStreamsHeads.GetByStreamType(mapper.StreamType);
                            if (remoteHeads == null)
                            {
                                Log.NoRemoteChanges(_logger, mapper);
                                continue;
                            }

                            // An UpToDate fetch status skips the type before RemovedStreams is
                            // even read.
                            if (remoteHeads.FetchStatus == StreamHeadsFetchStatus.UpToDate)
                            {
                                Log.LocalStreamsUpToDate(_logger, mapper);
                                continue;
                            }
                            
                            // Example: heads showing three removed streams reach
                            // RemoveUnobtainableStreams with those three heads, while zero removed
                            // heads are logged and skipped.
                            if (!remoteHeads.RemovedStreams.Any())
                            {
                                Log.NoDeleteCandidatesFound(_logger, mapper);
                                continue;
                            }

                            RemoveUnobtainableStreams(mapper, remoteHeads.RemovedStreams, domainEventsObserversRegistry);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.RemovingStreamsFailed(_logger, mapper, e);
                    }
                }
                
                // Runs even when some or all stream types failed, so reverts recorded for the
                // types that succeeded are still accepted; the registry is disposed only after
                // this.
                domainEventsObserversRegistry.AcceptChanges(context);
                Log.ChangesInObserversAccepted(_logger);
            }

            return PhaseResult.Success();
        }
    }

    /// <summary>
    /// Creates the local stream store and the upcaster once per stream type and reuses them for
    /// every head in the list. Removal is sequential and stops at the first exception, which
    /// propagates to the per-mapper catch in Execute.
    /// </summary>
    private void RemoveUnobtainableStreams(
        IMapEventStream mapper,
        IEnumerable<StreamHead> localHeadsToDelete,
        IDomainEventsObserversRegistry observers)
    {
        var localStream = _localEventStreamFactory.Create(mapper.StreamType);
        var upcaster = _eventsUpcasterFactory.Create(mapper.StreamType);
        foreach (var localHeadToDelete in localHeadsToDelete)
        {
            RemoveStream(localHeadToDelete.StreamKey, localStream, upcaster, observers);
        }
        
        // Reached only after every head was removed, so the count equals the heads in the list;
        // for three heads the message reads "Removed 3 stream of type" followed by the type name.
        Log.LocalStreamsRemoved(_logger, mapper, localHeadsToDelete);
    }

    /// <summary>
    /// Reverts the stream's effects on the observers before deleting it: events are read, upcast
    /// and passed to Revert, and the stream is removed afterwards whether or not it had events.
    /// </summary>
    private void RemoveStream(IIdentityEntity localStreamKeyToDelete,
        IEventsStream localStream, IUpcastEvents upcaster, IDomainEventsObserversRegistry observers)
    {
        Log.RemovingStream(_logger, localStreamKeyToDelete);

        // Blocks on the asynchronous read and uses only the event sequence from the returned
        // triple; a faulted read throws here, before anything is reverted or removed.
        var (_, localStreamEvents, _) = localStream.GetAllEvents(localStreamKeyToDelete).Result;
        // Null and empty sequences both skip upcasting and reverting but still go on to removal.
        if (localStreamEvents != null && localStreamEvents.Any())
        {
            // ToList reads the sequence once, before it is handed to the upcaster.
            localStreamEvents = upcaster.Upcast(localStreamEvents.ToList());
            Log.EventsUpcasted(_logger);
            // Revert runs before Remove, so if Revert throws, the stream stays in the local store.
            observers.Revert(localStreamEvents);
            Log.ChangesMadeByEventsReverted(_logger);
        }
        else
        {
            Log.NoEventsFound(_logger, localStreamKeyToDelete);
        }
        localStream.Remove(localStreamKeyToDelete);
        Log.LocalStreamRemoved(_logger);
    }

    /// <summary>
    /// Logging helpers built on LoggerMessage.Define delegates, each with event id 0 and the
    /// helper's own name as the event name.
    /// </summary>
    private static class Log
    {
        public static void UserLoggedOut(ILogger logger)
        {
            _userLoggedOutMessage(logger, null);
        }
        
        public static void RemoveUnobtainableStreamsStarted(
            ILogger logger,
            IMapEventStream mapper)
        {
            _removeUnobtainableStreamsStartedMessage(logger, mapper.StreamType.Name, null);
        } 
        
        public static void NoRemoteChanges(ILogger logger, IMapEventStream mapper)
        { 
            _noRemoteChangesMessage(logger, mapper.StreamType.Name, null);
        }
        
        public static void LocalStreamsUpToDate(ILogger logger, IMapEventStream mapper)
        { 
            _localStreamsUpToDateMessage(logger, mapper.StreamType.Name, null);
        }
        
        public static void NoDeleteCandidatesFound(ILogger logger, IMapEventStream mapper)
        { 
            _noDeleteCandidatesFoundMessage(logger, mapper.StreamType.Name, null);
        }
        
        private static readonly Action<ILogger, Exception> _userLoggedOutMessage = LoggerMessage.Define(
            LogLevel.Debug, new EventId(0, nameof(UserLoggedOut)),
            "User logged out, returning"
        );
        
        private static readonly Action<ILogger, string, Exception> _removeUnobtainableStreamsStartedMessage = LoggerMessage.Define<string>(
            LogLevel.Trace, new EventId(0, nameof(RemoveUnobtainableStreamsStarted)),
            "Checking unobtainable streams for type: {streamType}"
        );
        
        private static readonly Action<ILogger, string, Exception> _noRemoteChangesMessage = LoggerMessage.Define<string>(
            LogLevel.Debug, new EventId(0, nameof(NoRemoteChanges)), 
            "No remote changes in streams of type {streamType}"
        );
        
        private static readonly Action<ILogger, string, Exception> _localStreamsUpToDateMessage = LoggerMessage.Define<string>(
            LogLevel.Debug, new EventId(0, nameof(LocalStreamsUpToDate)), 
            "All local {streamType} streams are up to date"
        );
        
        private static readonly Action<ILogger, string, Exception> _noDeleteCandidatesFoundMessage = LoggerMessage.Define<string>(
            LogLevel.Debug, new EventId(0, nameof(NoDeleteCandidatesFound)), 
            "No unobtainable streams of type {streamType} have been found, skipping"
        );
        
        /// <summary>
        /// This level feeds both the IsEnabled check and the delegate definition, which keeps the
        /// two in step.
        /// </summary>
        private static readonly LogLevel _localStreamsRemovedLoggingLevel = LogLevel.Debug;

        public static void LocalStreamsRemoved(
            ILogger logger,
            IMapEventStream mapper,
            IEnumerable<StreamHead> localHeadsToDelete)
        {
            // The check avoids enumerating the heads with Count() when Debug logging is off.
            if (logger.IsEnabled(_localStreamsRemovedLoggingLevel))
            {
                _localStreamsRemovedMessage(logger, localHeadsToDelete.Count(), mapper.StreamType.Name, null);
            }
        }
        
        private static readonly Action<ILogger, int, string, Exception> _localStreamsRemovedMessage = LoggerMessage.Define<int, string>(
            _localStreamsRemovedLoggingLevel, new EventId(0, nameof(LocalStreamsRemoved)), 
            "Removed {streamCount} stream of type {streamType}"
        );
        
        private static readonly Action<ILogger, Exception> _changesMadeByEventsRevertedMessage = LoggerMessage.Define(
            LogLevel.Trace, new EventId(0, nameof(ChangesMadeByEventsReverted)), 
            "Changes made by events has been reverted"
        );

        public static void ChangesMadeByEventsReverted(ILogger logger)
        {
            _changesMadeByEventsRevertedMessage(logger, null);
        }
        
        private static readonly Action<ILogger, Exception> _eventsUpcastedMessage = LoggerMessage.Define(
            LogLevel.Trace, new EventId(0, nameof(EventsUpcasted)), 
            "Events upcasted"
        );

        public static void EventsUpcasted(ILogger logger)
        {
            _eventsUpcastedMessage(logger, null);
        }

        /// <summary>
        /// Shared by the IsEnabled guard and the message definition; the guard skips the stream
        /// key's ToString when Debug is off.
        /// </summary>
        private static readonly LogLevel _removingStreamLoggingLevel = LogLevel.Debug;

        public static void RemovingStream(ILogger logger, IIdentityEntity streamKey)
        {
            if (logger.IsEnabled(_removingStreamLoggingLevel))
            {
                _removingStreamMessage(logger, streamKey.ToString(), null);
            }
        }

        private static readonly Action<ILogger, string, Exception> _removingStreamMessage = LoggerMessage.Define<string>(
            _removingStreamLoggingLevel, new EventId(0, nameof(RemovingStream)), 
            "Removing stream {streamHead}"
        );
        
        private static readonly LogLevel _noEventsFoundLoggingLevel = LogLevel.Debug;

        public static void NoEventsFound(ILogger logger, IIdentityEntity streamKey)
        {
            if (logger.IsEnabled(_noEventsFoundLoggingLevel))
            {
                _noEventsFoundMessage(logger, streamKey.ToString(), null);
            }
        }
        
        private static readonly Action<ILogger, string, Exception> _noEventsFoundMessage = LoggerMessage.Define<string>(
            _noEventsFoundLoggingLevel, new EventId(0, nameof(NoEventsFound)), 
            "No events found for stream {streamHead}");

        public static void LocalStreamRemoved(ILogger logger)
        {
            _localStreamRemovedMessage(logger, null);
        }
        
        private static readonly Action<ILogger, Exception> _localStreamRemovedMessage = LoggerMessage.Define(
            LogLevel.Debug, new EventId(0, nameof(LocalStreamRemoved)), 
            "Local stream removed");

        public static void RemovingStreamsFailed(
            ILogger logger,
            IMapEventStream streamMapper,
            Exception e)
        {
            _removingStreamsFailedMessage(logger, streamMapper.StreamType.Name, e);
        }
        
        private static readonly Action<ILogger, string, Exception> _removingStreamsFailedMessage = LoggerMessage.Define<string>(
            LogLevel.Warning, new EventId(0, nameof(RemovingStreamsFailed)), 
            "Error while removing unobtainable streams of type {streamType}");

        public static void ChangesInObserversAccepted(ILogger logger)
        {
            _changesInObserversAcceptedMessage(logger, null);
        }
        
        private static readonly Action<ILogger, Exception> _changesInObserversAcceptedMessage = LoggerMessage.Define(
            LogLevel.Trace, new EventId(0, nameof(ChangesInObserversAccepted)), 
            "Changes in events observers has been accepted"
        );

        public static void SynchronizationDisabled(ILogger logger, Id<User>? userId)
        {
            // A missing user id is logged as Id<User>.Unknown instead of null.
            _synchronizationDisabledMessage(logger, userId ?? Id<User>.Unknown, null);
        }
        
        private static readonly Action<ILogger, Id<User>, Exception> _synchronizationDisabledMessage = LoggerMessage.Define<Id<User>>(
            LogLevel.Trace, new EventId(0, nameof(SynchronizationDisabled)), 
            "User profile has synchronization turned off (old client version): {userId}");
    }
}
