/*
 * Identifies a pushed command by its long id and its int execution index.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

public interface ICommandInfo
{
    long CommandId { get; }
    int ExecutionIndex { get; }
}
