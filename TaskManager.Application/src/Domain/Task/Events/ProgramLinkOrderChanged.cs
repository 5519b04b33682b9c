/*
 * Domain event reporting that a program's position in a task's execution order moved from OldOrder
 * to NewOrder.
 */
using AgentModel;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Domain.Task.Events;

internal sealed class ProgramLinkOrderChanged : DomainEvent
{
    public Guid TaskComponentUId { get; }

    public Guid TaskUniqueId { get; }

    public ProgramName ProgramName { get; }

    public int OldOrder { get; }
    
    public int NewOrder { get; }

    public ProgramLinkOrderChanged(Guid taskComponentUId, Guid taskUniqueId, ProgramName programName, int oldOrder, int newOrder)
    {
        // These guards run before any property is set: empty task ids, a blank program name or a
        // negative order throw ArgumentException, so a move from 2 to 0 is accepted but a move
        // from 2 to -1 is not. Equal old and new orders are not rejected.
        if(taskComponentUId == Guid.Empty) throw new ArgumentException(null, nameof(taskComponentUId));
        if(taskUniqueId == Guid.Empty) throw new ArgumentException(null, nameof(taskUniqueId));
        if(string.IsNullOrWhiteSpace(programName.Value)) throw new ArgumentException(null, nameof(programName));
        if(int.IsNegative(oldOrder)) throw new ArgumentException(null, nameof(oldOrder));
        if(int.IsNegative(newOrder)) throw new ArgumentException(null, nameof(newOrder));

        TaskComponentUId = taskComponentUId;
        TaskUniqueId = taskUniqueId;
        ProgramName = programName;
        OldOrder = oldOrder;
        NewOrder = newOrder;
    }
}
