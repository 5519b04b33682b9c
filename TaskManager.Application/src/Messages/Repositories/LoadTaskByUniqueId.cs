/*
 * Request that identifies a task by its unique Guid, stored as given.
 */
using System;

namespace TaskManager.Application.Messages.Repositories
{
    public sealed class LoadTaskByUniqueId
    {
        public LoadTaskByUniqueId(Guid id) =>
            UniqueId = id;

        public Guid UniqueId { get; }
    }
}
