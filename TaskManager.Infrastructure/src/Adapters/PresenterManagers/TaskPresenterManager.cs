/*
 * Keeps one task presenter per component id, builds each presenter from an add message and tells
 * the sender about it. A per-id modification value is kept after removal, so a presenter
 * re-created for that id starts from the saved value.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using System.Collections.Generic;
using TaskManager.Application;
using TaskManager.Application.Messages.PresenterManagers;
using TaskManager.Infrastructure.Adapters.ViewModels;

namespace TaskManager.Infrastructure.Adapters.PresenterManagers;

public sealed class TaskPresenterManager : BaseReplyAgent
{
    private readonly Dictionary<Guid, TaskPresenter> _presenters;
    private readonly Dictionary<Guid, int> _presenterModifications;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ISyncAgent _syncAgent;
    private readonly IChangeTaskParameterService _changeTaskParameterService;

    private void Handle(RemovePresenterByComponentUId c)
    {
        // A modification is saved only when a presenter was actually removed. A removal message
        // without a modification clears the saved value, and a message for an unknown id changes
        // nothing.
        _ = Prelude.Some(c.ComponentUId)
            .Where(_presenters.Remove)
            .Tap(uid => c.PresenterModification.Match(
                    modification => _presenterModifications[uid] = modification,
                    () => _presenterModifications.Remove(uid)
                )
            );
    }

    private void Handle(AddNewTaskPresenter c)
    {
        // An id with no saved modification passes 0, the default for int.
        var presenter = new TaskPresenter(c.ComponentUId, _errorHandler, _logAgent, _syncAgent, _changeTaskParameterService, _presenterModifications.GetValueOrDefault(c.ComponentUId))
        {
            ViewModel = new TaskEditorViewModel(
                c.Priority, c.Period, c.RunCount,
                c.Programs.OrderBy(p => p.Order).Select(program => new ProgramViewModel(
                    program.Name, program.Order, program.Image.To(), program.ErrorMessage.GetOrElse((string?)null), program.ErrorTitle.GetOrElse((string?)null))
                ), c.IsRunCountLimiterEnabled)
        };
        presenter.UpdateTitle(c.TaskName);

        _presenters[c.ComponentUId] = presenter;
        // The sender is optional; without one, the presenter is still stored but no one is told.
        c.Sender?.Send(new TaskPresenterCreated(c.ComponentUId, presenter));
    }

    private TaskPresenter? Handle(GetPresenterByComponentUId c)
        => _presenters.GetValueOrDefault(c.ComponentUId);
}
