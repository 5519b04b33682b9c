/*
 * Declares a factory that supplies the ILogger for the push changes phase.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

public interface ICreatePushChangesPhaseLogger
{
    ILogger Create();
}
