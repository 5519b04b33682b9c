/*
 * Checks, before any merge, that fetched remote changes were computed against the same local
 * stream versions that are committed now. EnsureChangesAreApplicable loads the committed stream
 * heads for the profile's user, then compares them per stream type with each remote stream's
 * considered local version and each removed stream's version. On the first mismatch it calls the
 * OnVersionsMismatch hook and notifies the fetch observer that this user's data changed, then
 * rejects the changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using User = TaskManager.Domain.Users.User;
using IStreamMapper = TaskManager.EventSourcing.Store.IMapEventStream;
using IObserveRemoteChangesFetch = TaskManager.Infrastructure.Commands.IObserveRemoteChangesFetch<TaskManager.Common.Id<TaskManager.Domain.Users.User>>;
using TaskManager.EventSourcing.Store;
using TaskManager.Domain;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Events;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Repositories;
using TaskManager.Application;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using IsReadOnlyAttribute = System.Runtime.CompilerServices.IsReadOnlyAttribute;
using TaskManager.Common.DataAccess;
using TaskManager.EventSourcing.Events;
using LocalStreams = TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;

namespace TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;

public class RemoteChangesApplicabilityValidator : ICheckRemoteChangesApplicability
{
    /// <summary>
    /// Protected so subclasses overriding OnVersionsMismatch can log and read the user.
    /// </summary>
    protected readonly ILogger Logger;
    protected readonly UserProfile Profile;
    private readonly IEnumerable<IStreamMapper> _eventStreamMappers;
    private readonly LocalStreams.ICommittedStreamsStateRepository _committedCommittedStreamsState;
    private readonly IObserveRemoteChangesFetch _observeRemoteChangesFetch;

    public RemoteChangesApplicabilityValidator(
        UserProfile profile,
       IEnumerable<IStreamMapper> eventStreamMappers,
        LocalStreams.ICommittedStreamsStateRepository committedCommittedStreamsState,
        ILoggerFactory loggerFactory,
        IObserveRemoteChangesFetch observeRemoteChangesFetch)
    {
        Profile = profile;
        _eventStreamMappers = eventStreamMappers;
        _committedCommittedStreamsState = committedCommittedStreamsState;
        _observeRemoteChangesFetch = observeRemoteChangesFetch;
        // The category is the runtime type's name, so a subclass logs under its own name.
        Logger = loggerFactory.CreateLogger(GetType().Name);
    }

    /// <summary>
    /// Called just before the fetch observer is notified on each version mismatch; the base does
    /// nothing.
    /// </summary>
    protected virtual void OnVersionsMismatch()
    {
    }
    
    /// <summary>
    /// Returns false for null changes, for a stream type missing from the changes, or on the first
    /// version mismatch; true otherwise.
    /// </summary>
    public bool EnsureChangesAreApplicable(StreamTypesRemoteChanges remoteChanges)
    {
        if (remoteChanges == null)
        {
            Logger.LogDebug("No remote changes");
            return false;
        }
        Logger.LogDebug("Fetching local streams heads");
        // Loaded once per call and shared by all mappers below.
        var localStreams = _committedCommittedStreamsState.Get(Profile.UserId);
        foreach (var mapper in _eventStreamMappers)
        {
            var summaryData = remoteChanges.GetByStreamType(mapper.StreamType);
            // Unlike the merge phase, a stream type absent from the remote changes rejects the
            // whole set.
            if (summaryData == null)
            {
                Logger.LogDebug($"Remote stream data for stream {mapper.StreamName} not available");
                return false;
            }

            var localStream = localStreams.GetByStreamName(mapper.StreamName);
            // Without local heads for this type no comparison is possible, so its remote data is
            // accepted unchecked.
            if (localStream == null)
            {
                Logger.LogDebug("Cannot get local heads data, skipping");
                continue;
            }

            foreach (var remote in summaryData.Data)
            {
                var localStreamHead = localStream.GetByStreamKey(remote.StreamKey);
                // A stream with no local head is new locally and is not checked; only existing
                // heads must match, e.g. local 4 against considered 4 passes, 5 against 4 fails.
                if (localStreamHead != null && localStreamHead.Version != remote.ConsideredLocalVersion)
                {
                    Logger.LogDebug($"Current local version {{localVersion}} mismatch considered in cache local version {{cacheConsideredLocalVersion}} for key: {{streamKey}} in stream: {{streamName}}", localStreamHead.Version, remote.ConsideredLocalVersion, remote.StreamKey, mapper.StreamName);
                    OnVersionsMismatch();
                    // Signals that the fetched data for this user is stale.
                    _observeRemoteChangesFetch.NotifyChanged(Profile.UserId);
                    return false;
                }
            }

            if (summaryData.RemovedStreams != null)
            {
                foreach (var removedStream in summaryData.RemovedStreams)
                {
                    var localStreamHead = localStream.GetByStreamKey(removedStream.StreamKey);
                    // Comparing an int? with an int here means a missing local head counts as a
                    // mismatch: with no head and a removed version of 3, null differs from 3 and
                    // the changes are rejected.
                    if (localStreamHead?.Version != removedStream.Version)
                    {
                        // A missing local head is logged as version -1.
                        Logger.LogDebug($"Current local version {{localVersion}} mismatch considered in cache local version {{cacheConsideredLocalVersion}} for key: {{streamKey}} in stream: {{streamName}}", localStreamHead?.Version ?? -1, removedStream.Version, removedStream.StreamKey, mapper.StreamName);
                        OnVersionsMismatch();
                        _observeRemoteChangesFetch.NotifyChanged(Profile.UserId);
                        return false;
                    }
                }
            }
        }
        // Reached only when every stream type was present and no checked version differed.
        return true;
    }
 }
