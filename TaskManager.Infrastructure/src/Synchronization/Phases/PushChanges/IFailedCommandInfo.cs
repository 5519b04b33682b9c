/*
 * Describes a failed push: the ids of the commands involved and their CommandFailReason.
 */
using System.Collections.Generic;

namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

public interface IFailedCommandInfo
{
    IEnumerable<long> CommandsIds { get; }
    CommandFailReason FailReason { get; }
}
