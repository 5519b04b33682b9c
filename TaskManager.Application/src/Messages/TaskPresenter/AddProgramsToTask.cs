/*
 * Message for the task presenter listing program names, their execution orders and an image as
 * bytes. Unlike the task manager variant, it has no task Guid and holds the order as an
 * ImmutableArray.
 */
using System.Collections.Immutable;

namespace TaskManager.Application.Messages.TaskPresenter
{
    public class AddProgramsToTask
    {
        public ImmutableArray<string> ProgramNames { get; }
        public ImmutableArray<int> ProgramExecutionOrder { get; }
        public ImmutableArray<byte> Image { get; }

        public AddProgramsToTask(ImmutableArray<string> programNames, ImmutableArray<int> programExecutionOrder, ImmutableArray<byte> image)
        {
            Image = image;
            ProgramNames = programNames;
            ProgramExecutionOrder = programExecutionOrder;
        }
    }
}
