/*
 * Domain event carrying a removed task's id and the list of program links it held when it was
 * removed.
 */
using AgentModel;
using FunctionalProgramming;

namespace TaskManager.Application.Domain.Task.Events;

internal sealed class TaskRemoved : DomainEvent
{
    internal Guid TaskUId { get; }
    
    internal FList<ProgramLink> LinkedPrograms { get; }
    
    internal TaskRemoved(Guid taskUId, FList<ProgramLink> linkedPrograms)
    {
        TaskUId = taskUId;
        LinkedPrograms = linkedPrograms;
    }
}
