/*
 * Message for the task manager presenter that names a task by Guid and lists program names, their
 * execution order and an image as raw bytes. Nothing ties the number of names to the length of the
 * order list. The constructor stores all four values as given.
 */
using System;
using System.Collections.Immutable;

namespace TaskManager.Application.Messages.TaskManagerPresenter
{
    public class AddProgramsToTask
    {
        public Guid TaskUniqueId { get; }
        public ImmutableArray<string> ProgramNames { get; }
        public IImmutableList<int> ProgramExecutionOrder { get; } 
        public ImmutableArray<byte> Image { get; }

        public AddProgramsToTask(Guid taskUniqueId, ImmutableArray<string> programNames, IImmutableList<int> programExecutionOrder, ImmutableArray<byte> image)
        {
            TaskUniqueId = taskUniqueId;
            ProgramNames = programNames;
            ProgramExecutionOrder = programExecutionOrder;
            Image = image;
        }
    }
}
