/*
 * Builds the tab document for a single task. It first awaits the open service for the given
 * component id, then asks the task presenter manager for the presenter registered under that id
 * and returns it as the tab. The presenter is looked up only after the open call completes, and
 * CreateDocument fails with InvalidOperationException if none is found.
 */
using EditorModule.MessageSystem;
using FunctionalProgramming;
using TaskManager.Infrastructure.Adapters.PresenterManagers;
using UniformResourceName;
using TaskManager.Application;
using TaskManager.Application.Messages.PresenterManagers;

namespace TaskManager.Infrastructure.Adapters;

internal class TaskDocumentFactory : IDocumentFactoryV2
{
    public Urn DocumentUrn { get; } = Urn.FromNss(Constants.TaskPluginName);
    private readonly TaskPresenterManager _editorPresenterManager;
    private readonly IOpenTaskInEditorService _openTaskInEditorService;

    public TaskDocumentFactory(TaskPresenterManager editorPresenterManager, 
        IOpenTaskInEditorService openTaskInEditorService)
    {
        _editorPresenterManager = editorPresenterManager;
        _openTaskInEditorService = openTaskInEditorService;
    }

    public async Task<TabDocument> CreateDocument(Guid componentUId)
    {
        await _openTaskInEditorService.OpenByComponentUId(componentUId);

        var optionPresenter = _editorPresenterManager
            .Ask<TaskPresenter>(new GetPresenterByComponentUId(componentUId))
            .AsOption();

        // An empty option means no presenter answered for this id. The throw inside Match then
        // propagates out of the async method, so the returned task faults instead of yielding a
        // null tab.
        var presenter = await optionPresenter.Match(
            presenter => presenter,
            () => throw new InvalidOperationException());

        return presenter;
    }
    
    [Obsolete("см. DocumentUrn")]
    public Urn PluginUrn => DocumentUrn;
}
