/*
 * Pushes a CommandsBatch together with a StateSynchronizationContext and reports a PushResult. The
 * longer overload adds a cesLockTimeout and a CancellationToken, so callers can bound waiting and
 * stop the push.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Infrastructure.Commands;

public interface IPushCommandToRemoteStream
{
    Task<PushResult> Push(CommandsBatch batch, StateSynchronizationContext context);

    Task<PushResult> Push(
        CommandsBatch batch,
        TimeSpan cesLockTimeout,
        StateSynchronizationContext context,
        CancellationToken cancellationToken
    );
}
