/*
 * Message that moves a program link within a task from one execution order to another. Every
 * argument is validated before any property is set.
 */
using System;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace TaskManager.Application.Messages.TaskManagerPresenter
{
    public sealed class UpdateProgramLinkOrder
    {
        public Guid TaskUniqueId { get; }
        public string ProgramName { get; }
        public int OldOrder { get; }
        public int NewOrder { get; }

        public UpdateProgramLinkOrder(Guid taskUniqueId, string programName, int oldOrder, int newOrder)
        {
            // An empty Guid is rejected with an ArgumentException whose message is null and whose
            // ParamName names the failing argument.
            if (taskUniqueId == Guid.Empty)
                throw new ArgumentException(null, nameof(taskUniqueId));

            // Null, empty and whitespace-only names all throw.
            if (string.IsNullOrWhiteSpace(programName))
                throw new ArgumentException(null, nameof(programName));

            // Zero is a valid order and only values below zero throw, so oldOrder 0 with newOrder
            // 3 passes while oldOrder -1 fails.
            if (int.IsNegative(oldOrder))
                throw new ArgumentException(null, nameof(oldOrder));

            if (int.IsNegative(newOrder))
                throw new ArgumentException(null, nameof(newOrder));

            TaskUniqueId = taskUniqueId;
            ProgramName = programName;
            OldOrder = oldOrder;
            NewOrder = newOrder;
        }
    }
}
