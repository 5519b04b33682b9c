namespace TaskManager.Infrastructure.Commands;

/// <summary>
/// The queue of commands executed locally and not yet pushed to the remote streams.
/// </summary>
public interface IUncommittedCommandsQueue : IPeekUncommittedCommands, IDequeueUncommittedCommands
{
}
