/*
 * Observer that is told when synchronization pauses and when it resumes.
 */
namespace TaskManager.Infrastructure.Synchronization;

public interface IObserveSynchronizationProcess
{
    void Paused();

    void Resumed();
}
