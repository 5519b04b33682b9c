/*
 * Domain event reporting that program links were added to a task. It carries the task's component
 * id, unique id and name along with the links, all stored without checks.
 */
using AgentModel;
using FunctionalProgramming;

namespace TaskManager.Application.Domain.Task.Events;

internal class ProgramsLinked : DomainEvent
{
    internal Guid TaskComponentUId { get; }
    
    internal Guid TaskUniqueId { get; }
    
    internal string TaskName { get; }
    
    internal FList<ProgramLink> ProgramLinks { get; }

    public ProgramsLinked(Guid taskComponentUId, Guid taskUniqueId, string taskName, FList<ProgramLink> programLinks)
    {
        TaskComponentUId = taskComponentUId;
        TaskUniqueId = taskUniqueId;
        TaskName = taskName;
        ProgramLinks = programLinks;
    }
}
