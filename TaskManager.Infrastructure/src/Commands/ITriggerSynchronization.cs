/*
 * Exposes an array of WaitHandle signals. WaitHandle.WaitAny accepts at most 64 handles.
 */
namespace TaskManager.Infrastructure.Commands;

public interface ITriggerSynchronization
{
    WaitHandle[] SynchronizationSignals { get; }
}
