/*
 * Holds the wait handles given at construction as the synchronization triggers. A null argument
 * becomes an empty array, so SynchronizationSignals is never null.
 */
using TaskManager.Infrastructure.Commands;
using System.Threading;

namespace TaskManager.Infrastructure.Synchronization
{
    public class SynchronizationTriggers : ITriggerSynchronization
    {
        public WaitHandle[] SynchronizationSignals { get; }

        public SynchronizationTriggers(params WaitHandle[] waitHandles)
        {
            SynchronizationSignals = waitHandles ?? new WaitHandle[] {};
        }
    }
}
