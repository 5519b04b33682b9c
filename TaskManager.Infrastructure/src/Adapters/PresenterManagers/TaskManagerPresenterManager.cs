/*
 * Keeps one task-manager presenter per component id and answers messages to add, remove or look
 * one up. Adding builds the presenter's view model from the message's task data and stores it
 * under the id. Lookups reply with the stored presenter, or null when none is stored. All
 * presenters share this agent's error handler, its log agent and a child sync agent whose output
 * is sent back to this agent.
 */
using TaskManager.Infrastructure.Adapters.ViewModels;
using FunctionalProgramming;
using TaskManager.Application.Messages.PresenterManagers;
using AgentModel;
using AgentModel.Contract;
using TaskManager.Application.Messages.PresenterManagers.BoundaryObjects;
using TaskManager.Infrastructure.Properties;

namespace TaskManager.Infrastructure.Adapters.PresenterManagers;

public sealed class TaskManagerPresenterManager : BaseReplyAgent
{
    private readonly Dictionary<Guid, TaskManagerPresenter> _presenters;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ISyncAgent _syncAgent;

    public TaskManagerPresenterManager(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
        : base(errorHandler, TaskScheduler.FromCurrentSynchronizationContext(), logAgent)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _presenters = new Dictionary<Guid, TaskManagerPresenter>();
        _syncAgent = Agent.StartSync(Agent.NameAsChild<TaskManagerPresenterManager>("Sync"),
            Self.Send,
            errorHandler.Send,
            logAgent.Send);

        RegisterAskHandler<GetPresenterByComponentUId, TaskManagerPresenter>(Handle);
        RegisterHandler<AddNewTaskManagerPresenter>(Handle);
        RegisterHandler<RemovePresenter>(Handle);
    }

    private void Handle(RemovePresenter c)
    {
        _ = _presenters.Remove(c.ComponentUId);
    }

    private void Handle(AddNewTaskManagerPresenter c)
    {
        var presenter = new TaskManagerPresenter(c.ComponentUId, _errorHandler, _logAgent, _syncAgent)
        {
            ViewModel = new TaskManagerEditorViewModel(c.Tasks
                .Select(t => new TaskNodeViewModel(t.TaskName, t.ErrorMessage)
                {
                    TaskUId = t.UniqueId,
                    CallType = Resources.CyclicCallType,
                    Priority = t.PriorityValue,
                    Children = [.. t.Programs.OrderBy(p => p.Order).Select(p => new ProgramLinkNodeViewModel(p.Name, p.Order, p.ErrorTitle, p.ErrorMessage, p.Image.To()))],
                })
                .OrderBy(item => item.Name))
        };

        // The indexer replaces any presenter already stored for the id instead of throwing.
        _presenters[c.ComponentUId] = presenter;
    }

    private TaskManagerPresenter? Handle(GetPresenterByComponentUId c)
        => _presenters.GetValueOrDefault(c.ComponentUId);

	internal sealed class RemovePresenter(Guid componentUId)
	{
		public Guid ComponentUId { get; } = componentUId;
	}
}
