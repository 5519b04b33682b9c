/*
 * Domain event identifying a task by its component id and unique id, together with a program link
 * error and the list of program links that have an error. The constructor stores all four values
 * without checking them.
 */
using AgentModel;
using FunctionalProgramming;

namespace TaskManager.Application.Domain.Task.Events;

internal class HighPriorityProgramErrorChanged : DomainEvent
{
    internal Guid TaskComponentUId { get; }
    internal Guid TaskUniqueId { get; }
    internal ProgramLinkError ProgramLinkError { get; }
    internal FList<ProgramLink> ProgramLinksWithError { get; }

    internal HighPriorityProgramErrorChanged(Guid taskComponentUId, Guid taskUniqueId, ProgramLinkError programLinkError, FList<ProgramLink> programLinksWithError)
    {
        TaskComponentUId = taskComponentUId;
        TaskUniqueId = taskUniqueId;
        ProgramLinkError = programLinkError;
        ProgramLinksWithError = programLinksWithError;
    }
}
