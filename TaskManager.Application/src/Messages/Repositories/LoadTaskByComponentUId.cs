/*
 * Request that looks up a task by the Guid of its component, kept as given without checks.
 */
using System;

namespace TaskManager.Application.Messages.Repositories
{
    internal sealed class LoadTaskByComponentUId
    {
        public LoadTaskByComponentUId(Guid componentGuid)
        {
            ComponentGuid = componentGuid;
        }

        public Guid ComponentGuid { get;}
    }
}
