/*
 * Contract for linking named programs to a task in the given execution orders, with success
 * reported on a channel.
 */
using System.Collections.Immutable;
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface ILinkProgramsToTaskService
{
    Task LinkBy(Guid taskComponentUId, ImmutableArray<string> programNames, ImmutableArray<int> programExecutionOrder, IMessageChannel<SuccessfulResult> returnChannel);
}
