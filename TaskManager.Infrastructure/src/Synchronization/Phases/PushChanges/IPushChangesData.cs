/*
 * Carries the result of pushing commands: which ones succeeded, which failed and why, the last
 * success, and version-change and pending flags.
 */
using System.Collections.Generic;

namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

public interface IPushChangesData
{
    IEnumerable<ICommandInfo> SucceededCommandsIds { get; }
    IFailedCommandInfo FailedCommand { get; }
    ICommandInfo LastSucceededCommand { get; }
    bool VersionChangedExceptionOccured { get; }
    bool IsPending { get; }
}
