/*
 * Creates the task manager tab document for a component id. It awaits the open service for that
 * id, then asks the task manager presenter manager for the matching presenter and returns it. A
 * null answer raises InvalidOperationException, so callers never receive a null tab.
 */
using EditorModule.MessageSystem;
using TaskManager.Application;
using TaskManager.Infrastructure.Adapters.PresenterManagers;
using UniformResourceName;
using TaskManager.Application.Messages.PresenterManagers;

namespace TaskManager.Infrastructure.Adapters;

internal class TaskManagerDocumentFactory : IDocumentFactoryV2
{
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.TaskManagerPluginName);
    private readonly TaskManagerPresenterManager _editorPresenterManager;
    private readonly IOpenTaskManagerService _openTaskManagerService;

    public TaskManagerDocumentFactory(
        TaskManagerPresenterManager editorPresenterManager,
        IOpenTaskManagerService openTaskManagerService)
    {
        _editorPresenterManager = editorPresenterManager;
        _openTaskManagerService = openTaskManagerService;
    }

    public async Task<TabDocument> CreateDocument(Guid componentUId)
    {
        await _openTaskManagerService.Open(componentUId);

        // Await binds tighter than ??, so the null check applies to the awaited presenter rather
        // than to the task itself.
        var taskDocument = await _editorPresenterManager
            .Ask<TaskManagerPresenter?>(new GetPresenterByComponentUId(componentUId)) ?? throw new InvalidOperationException();

        return taskDocument;
    }
    
    [Obsolete("см. DocumentUrn")]
    public Urn PluginUrn => DocumentUrn;
}
