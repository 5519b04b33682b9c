/*
 * Creates the ILogger for the unobtainable-streams deletion phase.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;

public interface ICreateDeleteUnobtainableStreamsPhaseLogger
{
    ILogger Create();
}
