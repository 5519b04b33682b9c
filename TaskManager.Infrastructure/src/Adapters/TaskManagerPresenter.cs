/*
 * Shows the task manager's tree of tasks and their program links as a tab document and keeps that
 * tree in step with incoming messages. Each presenter message type is registered with a
 * MessageRegistrator and routed to a private Handle overload. The agent that runs these handlers
 * gets a scheduler taken from the synchronization context current at construction, so the handlers
 * change ViewModel's observable collections there. Lookups by task id, or by program name plus
 * execution order, throw InvalidOperationException when nothing matches. Closing the tab posts
 * RemovePresenter to the presenter manager.
 */
using UniformResourceName;
using TaskManager.Application;
using AgentModel;
using AgentModel.Contract;
using TaskManager.Application.Messages;
using TaskManager.Infrastructure.Adapters.ViewModels;
using System.Collections.ObjectModel;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using Task = System.Threading.Tasks.Task;
using Translator = TaskManager.Infrastructure.Translators.Translator;
using PresenterMessages = TaskManager.Application.Messages.TaskManagerPresenter;
using static TaskManager.Infrastructure.Adapters.PresenterManagers.TaskManagerPresenterManager;

namespace TaskManager.Infrastructure.Adapters;

public sealed class TaskManagerPresenter : TabDocument, IAgent
{
    public override Urn DocumentUrn { get; } = Urn.FromNss(Constants.TaskManagerPluginName);

    public TaskManagerEditorViewModel ViewModel { get; init; }

    /// <summary>
    /// Agent that owns this presenter's mailbox; Send, Stop and Name all delegate to it.
    /// </summary>
    private readonly IAgent _self;
    /// <summary>
    /// Used only to post RemovePresenter when the tab closes.
    /// </summary>
    private readonly ISyncAgent _presenterManager;

    public TaskManagerPresenter(
        Guid uniqueId,
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logger,
        ISyncAgent presenterManager) : base(uniqueId)
    {
        _presenterManager = presenterManager;

        ViewModel = new TaskManagerEditorViewModel(Array.Empty<TreeNodeViewModel>());
        Title = Properties.Resources.TaskManagerEditorTitle;

        var commandRegistrator = new MessageRegistrator(Agent.NameFromType(this));
        // TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException when
        // the constructing thread has no synchronization context, so the presenter must be built
        // on a thread that has one.
        _self = Agent.Start(
            ownerName: commandRegistrator.OwnerAgentName,
            receive: commandRegistrator.Handle,
            raiseError: errorHandler.Send,
            log: logger.Send,
            scheduler: TaskScheduler.FromCurrentSynchronizationContext());

        // Overload resolution picks the Handle whose parameter type matches each registered
        // message type.
        commandRegistrator.RegisterHandler<PresenterMessages.AddTask>(Handle);
        commandRegistrator.RegisterHandler<PresenterMessages.UpdateTaskName>(Handle);
        commandRegistrator.RegisterHandler<PresenterMessages.RemoveTask>(Handle);
        commandRegistrator.RegisterHandler<PresenterMessages.AddProgramsToTask>(Handle);
        commandRegistrator.RegisterHandler<PresenterMessages.UpdateTaskPriority>(Handle);
        commandRegistrator.RegisterHandler<PresenterMessages.RemoveProgramFromTask>(Handle);
        commandRegistrator.RegisterHandler<PresenterMessages.UpdateTaskErrors>(Handle);
        commandRegistrator.RegisterHandler<PresenterMessages.UpdateProgramLinkOrder>(Handle);
    }

    internal TaskManagerPresenter() : base(Guid.NewGuid())
    {
    }
    
    /// <summary>
    /// The presenter is removed from the manager only if the base class allows the close; a refused
    /// close leaves it registered.
    /// </summary>
    public override bool OnClose()
    {
        if (!base.OnClose())
            return false;

        _presenterManager.Post(new RemovePresenter(UniqueId));

        return true;
    }
    
    /// <summary>
    /// ProgramNames and ProgramExecutionOrder are parallel arrays read at the same index, and every
    /// link gets the same image. Each link is inserted before the first child whose Order is not
    /// less than its own. Example: with children at orders 1, 3 and 5, a new order 4 gives a
    /// TakeWhile count of 2 and lands between 3 and 5. A new order 3 gives a count of 1 and goes
    /// before the existing 3.
    /// </summary>
    private void Handle(PresenterMessages.AddProgramsToTask c)
    {
        var taskNodeViewModel = FindTaskBy(c.TaskUniqueId);
        for (int i = 0; i < c.ProgramNames.Length; ++i)
        {
            taskNodeViewModel.Children.Insert(
                index: taskNodeViewModel.Children.TakeWhile(link => link.Order < c.ProgramExecutionOrder[i]).Count(),
                item: new ProgramLinkNodeViewModel(
                    name: c.ProgramNames[i],
                    order: c.ProgramExecutionOrder[i],
                    errorTitle: Prelude.None,
                    errorMessage: Prelude.None,
                    image: Translator.To(c.Image)));
        }
    }

    private void Handle(PresenterMessages.RemoveTask command)
    {
        var taskNodeViewModel = FindTaskBy(command.TaskUId);
        ViewModel.Tasks.Remove(taskNodeViewModel);
    }

    private void Handle(PresenterMessages.RemoveProgramFromTask c)
    {
        var taskNodeViewModel = FindTaskBy(c.TaskUniqueId);
        var programLink = FindProgramLinkBy(c.ProgramName, c.ProgramExecutionOrder, taskNodeViewModel.Children);
        taskNodeViewModel.Children.Remove(programLink);

        // The task's error message is cleared only when no links remain or every remaining link is
        // valid; otherwise it keeps its current text.
        if (taskNodeViewModel.Children.Count == 0
            || taskNodeViewModel.Children.All(ProgramLinkIsValid))
        {
            taskNodeViewModel.ErrorMessage = string.Empty;
        }
    }

    private void Handle(PresenterMessages.UpdateTaskName c)
    {
        FindTaskBy(c.TaskUId).Name = c.TaskName;
    }

    private void Handle(PresenterMessages.UpdateTaskErrors command)
    {
        var taskNodeViewModel = FindTaskBy(command.TaskUniqueId);

        command.ChangedLinks.ForEach(changedProgramLink =>
        {
            var programLink = FindProgramLinkBy(changedProgramLink.Name, changedProgramLink.Order, taskNodeViewModel.Children);
            programLink.SetError(changedProgramLink.ErrorTitle, changedProgramLink.ErrorMessage);
            programLink.Image = Translator.To(changedProgramLink.Image);
        });

        // The task flag is recomputed over all children, not just the changed ones, so a link
        // still in error keeps the task marked as having problems.
        taskNodeViewModel.ErrorMessage = taskNodeViewModel.Children.Any(link => !ProgramLinkIsValid(link))
            ? Properties.Resources.TaskHasProblemsFound
            : string.Empty;
    }

    private void Handle(PresenterMessages.AddTask c)
    {
        ViewModel.Tasks.Add(new TaskNodeViewModel(c.TaskName, Prelude.None)
        {
            TaskUId = c.UniqueId,
            CallType = Properties.Resources.CyclicCallType,
            Children = new ObservableCollection<ProgramLinkNodeViewModel>(),
            Priority = c.PriorityValue,
        });

        // Tasks are re-sorted by Name by clearing and re-adding after each add. UpdateTaskName
        // does not re-sort, so a rename can leave the list out of order.
        SortViewModels(ViewModel.Tasks);
    }

    private void Handle(PresenterMessages.UpdateTaskPriority c)
    {
        FindTaskBy(c.TaskUId).Priority = c.NewPriority;
    }

    private void Handle(PresenterMessages.UpdateProgramLinkOrder c)
    {
        // The link is matched by case-insensitive name and its old order, and its Order is changed
        // in place. Its position in Children does not move, so Children may stop being sorted by
        // Order.
        FindTaskBy(c.TaskUniqueId).Children
            .FirstOrDefault(link => EqualsProgramNames(link.Name, c.ProgramName) && link.Order == c.OldOrder).AsOption()
            .GetOrElse(() => throw new InvalidOperationException()).Order = c.NewOrder;
    }

    public override bool IsModified() => false;

    public Task Send(object message) => _self.Send(message);

    public StopWaiting Stop() => _self.Stop();

    public string Name => _self.Name;

    /// <summary>
    /// Tasks is typed as TreeNodeViewModel, so OfType narrows the search to task nodes.
    /// SingleOrDefault also throws if two tasks share an id.
    /// </summary>
    private TaskNodeViewModel FindTaskBy(Guid uniqueId) =>
        ViewModel.Tasks
            .OfType<TaskNodeViewModel>()
            .SingleOrDefault(t => t.TaskUId == uniqueId).AsOption()
            .GetOrElse(() => throw new InvalidOperationException());

    /// <summary>
    /// A link is identified by name, ignoring case, together with its execution order;
    /// SingleOrDefault throws if two links match both.
    /// </summary>
    private static ProgramLinkNodeViewModel FindProgramLinkBy(string name, int order, IEnumerable<ProgramLinkNodeViewModel> source) =>
        source.SingleOrDefault(link => EqualsProgramNames(link.Name, name) && link.Order == order).AsOption()
            .GetOrElse(() => throw new InvalidOperationException());

    private static void SortViewModels(ObservableCollection<TreeNodeViewModel> collection)
    {
        var sorted = collection.OrderBy(item => item.Name).ToArray();
        collection.Clear();
        foreach (var item in sorted)
        {
            collection.Add(item);
        }
    }

    /// <summary>
    /// A link counts as valid only when both its error message and its error title are null or
    /// empty.
    /// </summary>
    private static bool ProgramLinkIsValid(ProgramLinkNodeViewModel programLink)
    {
        return string.IsNullOrEmpty(programLink.ErrorMessage) && string.IsNullOrEmpty(programLink.ErrorTitle);
    }

    /// <summary>
    /// Uses the invariant culture and ignores case, so "Main" and "MAIN" are treated as the same
    /// program.
    /// </summary>
    private static bool EqualsProgramNames(string a, string b)
    {
        return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
    }
}
