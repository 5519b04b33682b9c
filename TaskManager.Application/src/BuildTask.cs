/*
 * Carries a build request: the component id of the task to build and the header whose return
 * channel receives the build result.
 */
using System;
using EditorModule.MessageSystem.CommandHeaders;
using EditorModule.Messages.CommandResults;

namespace TaskManager.Application
{
    public sealed class BuildTask
    {
        internal ReturnAddressHeader<BuildComponentResult> Header { get; }
        internal Guid ComponentUId { get; }
        public BuildTask(ReturnAddressHeader<BuildComponentResult> header, Guid componentUId)
        {
            Header = header;
            ComponentUId = componentUId;
        }
    }
}
