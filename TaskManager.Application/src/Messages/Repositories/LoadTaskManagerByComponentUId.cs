/*
 * Request that identifies a task manager through a component Guid, stored without validation.
 */
using System;

namespace TaskManager.Application.Messages.Repositories
{
    internal sealed class LoadTaskManagerByComponentUId 
    {
        public LoadTaskManagerByComponentUId(Guid componentGuid) =>
            ComponentGuid = componentGuid;

        public Guid ComponentGuid { get; }
    }
}
