/*
 * Message carrying a task Guid and the FList of ProgramData whose links changed. Only the Guid is
 * validated, and Guid.Empty is rejected, while the list is stored as given. The constructor is
 * internal.
 */
using System;
using FunctionalProgramming;
using TaskManager.Application.BoundaryObjects;

namespace TaskManager.Application.Messages.TaskManagerPresenter
{
    public sealed class UpdateTaskErrors
    {
        public Guid TaskUniqueId { get; }
        public FList<ProgramData> ChangedLinks { get; }

        internal UpdateTaskErrors(Guid taskUniqueId, FList<ProgramData> changedLinks)
        {
            if (taskUniqueId == Guid.Empty)
                throw new ArgumentException(null, nameof(taskUniqueId));

            TaskUniqueId = taskUniqueId;
            ChangedLinks = changedLinks;
        }
    }
}
