/*
 * Declares a disposable scope that hands out a state synchronizer, a status broadcaster and a
 * state changes log; ICreateSynchronizationScope builds one per UserProfile.
 */
using System;
using TaskManager.Infrastructure.Synchronization.StateChanges;

namespace TaskManager.Infrastructure.Synchronization;

public interface ISynchronizationScope : IDisposable
{
    ISynchronizeState GetStateSynchronizer();

    IBroadcastSynchronizationStatus GetStatusBroadcaster();

    StateChangesLog GetStateChangesLog();
}
