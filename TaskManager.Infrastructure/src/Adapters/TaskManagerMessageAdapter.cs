/*
 * Message consumer for the task manager plugin, keyed by the same URN that the task manager
 * documents use.
 */
using EditorModule.MessageSystem;
using UniformResourceName;
using TaskManager.Application;


namespace TaskManager.Infrastructure.Adapters;

public sealed class TaskManagerMessageAdapter : MessageConsumer
{
    public override Urn PluginUrn { get; } = Urn.FromNss(Constants.TaskManagerPluginName);
}
