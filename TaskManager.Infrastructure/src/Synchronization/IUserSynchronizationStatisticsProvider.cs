/*
 * Provides a user's synchronization statistics and records a new merge date.
 */
using System;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;
using TaskManager.Infrastructure.Synchronization.StateChanges;

namespace TaskManager.Infrastructure.Synchronization;

public interface IUserSynchronizationStatisticsProvider
{
    UserSynchronizationStatistics GetSynchronizationStatistics();

    void UpdateMergeDate(DateTime mergeDate);
}
