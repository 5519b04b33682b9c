/*
 * Presents one task as an editor tab and keeps its view model in step with messages from the
 * application layer. The four commands read the current view model value and pass it, with this
 * tab's UniqueId and its own agent, to IChangeTaskParameterService. Messages sent to that agent
 * are routed to the private Handle overloads, which edit the Programs collection, program errors
 * and the title. Modification is tracked by comparing the view model's current hash with
 * _initModification, the hash saved at load or last save, and the title shows a trailing '*' while
 * they differ.
 */
using System.Collections.ObjectModel;
using System.Collections.Immutable;
using System.Linq;
using AgentModel.Contract;
using AgentModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using FunctionalProgramming;
using TaskManager.Application;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Messages;
using TaskManager.Infrastructure.Adapters.ViewModels;
using UniformResourceName;
using Task = System.Threading.Tasks.Task;
using TaskPresenterMessages = TaskManager.Application.Messages.TaskPresenter;

namespace TaskManager.Infrastructure.Adapters;

public sealed class TaskPresenter : EditorModule.MessageSystem.TabDocument, IAgent
  {
    private readonly ISyncAgent             _presenterManager;
    /// <summary>
    /// Baseline hash of the view model; IsModified compares against it, MarkAsSaved resets it, and
    /// OnClose hands it to the presenter manager.
    /// </summary>
    private       int                     _initModification;
    /// <summary>
    /// Marker appended to the tab title while there are unsaved changes and stripped once the hash
    /// matches the baseline again.
    /// </summary>
    private const char                    EditStar = '*'; 
    public override Urn DocumentUrn { get; } = Urn.FromNss(Constants.TaskPluginName);

    /// <summary>
    /// Internal agent that receives every message for this presenter; Send, Stop and Name delegate
    /// to it, and it is the reply target passed to the parameter service.
    /// </summary>
    private readonly IAgent             _self;
    
    private readonly IChangeTaskParameterService _changeTaskParameterService;

    public IAsyncRelayCommand ChangeTaskRunCountCommand { get; }
    public IAsyncRelayCommand ChangeTaskPeriodCommand { get; }
    public IAsyncRelayCommand ChangeTaskPriorityCommand { get; }
    public IAsyncRelayCommand SwitchTaskRunCountLimiterCommand { get; }
    public TaskEditorViewModel? ViewModel { get; init; }

    public TaskPresenter(Guid uniqueId,
                            IAgent<Exception>  errorHandler,
                            IAgent<LogMessage> logAgent,
                            ISyncAgent         presenterManager,
                            IChangeTaskParameterService changeTaskParameterService,
                            int                initModification) : base(uniqueId)
    {
        _presenterManager = presenterManager;
        _initModification = initModification;
        
        ViewModel =
            new TaskEditorViewModel(string.Empty, string.Empty, string.Empty, [], false);

        var agentName = Agent.NameFromType<TaskPresenter>();
        var mr = new MessageRegistrator(agentName);

        // The agent runs its handlers on a scheduler built from the current synchronization
        // context, so the constructor must run on a thread that has one, and handlers may then
        // touch the bindable view model directly.
        _self = Agent.Start(
                                         agentName,
                                         mr.Handle,
                                         errorHandler.Send,
                                         logAgent.Send,
                                         // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                         TaskScheduler.FromCurrentSynchronizationContext(),
                                         false);
        
        _changeTaskParameterService = changeTaskParameterService;

        ChangeTaskRunCountCommand =
            new AsyncRelayCommand(OnChangeTaskRunCount);
        ChangeTaskPeriodCommand =
            new AsyncRelayCommand(OnChangeTaskPeriod);
        ChangeTaskPriorityCommand =
            new AsyncRelayCommand(OnChangeTaskPriority);
        SwitchTaskRunCountLimiterCommand =
            new AsyncRelayCommand<bool>(OnSwitchTaskRunCountLimiter);
        
        // Each message type maps to the Handle overload with the matching parameter type.
        mr.RegisterHandler<TaskPresenterMessages.MarkAsSaved>(Handle);
        mr.RegisterHandler<TaskPresenterMessages.UpdateTitle>(Handle);
        mr.RegisterHandler<TaskPresenterMessages.MarkProgramAsInvalid>(Handle);
        mr.RegisterHandler<TaskPresenterMessages.RemoveProgramLinkError>(Handle);
        mr.RegisterHandler<TaskPresenterMessages.AddProgramsToTask>(Handle);
        mr.RegisterHandler<TaskPresenterMessages.RemoveProgramFromTask>(Handle);
        mr.RegisterHandler<TaskPresenterMessages.UpdateProgramLinkOrder>(Handle);
    }

    /// <summary>
    /// Leaves the agent, the service, the commands and ViewModel unset, so only members that use
    /// none of them can be called on an instance made this way.
    /// </summary>
    internal TaskPresenter() : base(Guid.NewGuid())
    {
    }

    private Task OnChangeTaskRunCount() =>
        _changeTaskParameterService.ChangeTaskRunCount(ViewModel!.RunCount, UniqueId, _self);

    private Task OnChangeTaskPeriod() =>
        _changeTaskParameterService.ChangeTaskPeriod(ViewModel!.Period, UniqueId, _self);

    private Task OnChangeTaskPriority() =>
        _changeTaskParameterService.ChangeTaskPriority(ViewModel!.Priority, UniqueId, _self);

    private Task OnSwitchTaskRunCountLimiter(bool isEnable)
    {
        return _changeTaskParameterService.SwitchRunCountLimiter(isEnable, UniqueId, _self); 
    }
        
    /// <summary>
    /// Names and ProgramExecutionOrder are paired by index. Each link is inserted at its Order, or
    /// appended when Order is past the end; the list is then rebuilt sorted by Order. OrderBy is
    /// stable, so with existing [A(0), B(1)], adding C(1) inserts at index 1 and the result stays
    /// [A, C, B].
    /// </summary>
    private void Handle(TaskPresenterMessages.AddProgramsToTask c)
    {
        c.ProgramNames
         .Select((name, i) => new ProgramViewModel(name, c.ProgramExecutionOrder[i], Translator.To(c.Image), null, null))
         .ForEach(newLink =>
                  {
                      if (newLink.Order <= ViewModel!.Programs.Count)
                      {
                          ViewModel.Programs.Insert(newLink.Order, newLink);
                      }
                      else
                      {
                          ViewModel.Programs.Add(newLink);
                      }
                  });
        
        // Assigning a new collection, not sorting in place, makes the Programs setter raise change
        // notifications for Programs and HasErrors.
        ViewModel!.Programs =
            new ObservableCollection<ProgramViewModel>(ViewModel.Programs.OrderBy(p => p.Order));
        
        UpdateTitle();
    }
    
    private void Handle(TaskPresenterMessages.RemoveProgramFromTask c)
    {
        // SingleOrDefault throws when two links match, and the coalesce throws when none does, so
        // only a single exact match by order and case-insensitive name is removed.
        var programLink =
            ViewModel!.Programs.SingleOrDefault(p => p.Order       == c.ProgramExecutionOrder &&
                                                     EqualsProgramNames(p.Name, c.ProgramName)) ??
            throw new InvalidOperationException();

        ViewModel.Programs.Remove(programLink);
        
        UpdateTitle();
    }
    
    /// <summary>
    /// Clears the error on every link with that name; the title is not refreshed because errors and
    /// images do not feed the view model hash.
    /// </summary>
    private void Handle(TaskPresenterMessages.RemoveProgramLinkError c)
    {
        foreach (var program in ViewModel!.Programs.Where(program => EqualsProgramNames(program.Name, c.ProgramName)))
        {
            program.RemoveError();
            program.Image = Translator.To(c.Image);
        }
    }

    private void Handle(TaskPresenterMessages.MarkAsSaved command)
    {
        // Takes the current hash as the new baseline so IsModified returns false and the following
        // UpdateTitle drops the star.
        _initModification = ViewModel!.GetHashCode();
        
        UpdateTitle();
    }

    private void Handle(TaskPresenterMessages.MarkProgramAsInvalid command)
    {
        // Every link with the program name, compared case-insensitively, gets the error text and
        // the new image; with no match nothing changes.
        var zeroOrOnePrograms = ViewModel!.Programs.Where(program => EqualsProgramNames(program.Name, command.ProgramName)).ToList();

        if(zeroOrOnePrograms.Count == 0)
        {
            return;
        }

        foreach (var program in zeroOrOnePrograms)
        {
            program.SetError(command.ErrorMessage, command.ErrorTitle);
            program.Image = Translator.To(command.Image);
        }
    }
    
    private void Handle(TaskPresenterMessages.UpdateTitle c)
    {
        // The star is reapplied to the new name if the task is still modified.
        UpdateTitle(c.TaskName);
    }
    
    private void Handle(TaskPresenterMessages.UpdateProgramLinkOrder c)
    {
        // Looks at the link currently sitting at index NewOrder; a name mismatch throws
        // InvalidOperationException, and an index outside the list throws from the collection
        // indexer. When that link's Order already equals NewOrder nothing changes; otherwise its
        // Order is set, the list is rebuilt sorted, and the title refreshed.
        Prelude.Some(ViewModel!.Programs[c.NewOrder])
               .Where(program => EqualsProgramNames(program.Name, c.ProgramName))
               .Match(
                      programLink => Prelude.Some(programLink).If(_ => programLink.Order != c.NewOrder, _ =>
                                                        {
                                                            programLink.Order = c.NewOrder;

                                                            ViewModel.Programs =
                                                                new ObservableCollection<ProgramViewModel>(ViewModel.Programs
                                                                    .OrderBy(p => p.Order));

                                                            UpdateTitle();
                                                        }),
                      () => throw new InvalidOperationException());
    }
    
    public override bool IsModified() => _initModification != ViewModel!.GetHashCode();

    public override bool OnClose()
    {
        // When the base class declines to close, the presenter manager is not told and the tab
        // stays registered.
        if (base.OnClose() == false)
        {
            return false;
        }

        // Passes the saved baseline hash along with the id so the manager knows which state was
        // last saved.
        _presenterManager.Post(
                               new PresenterManagers.RemovePresenterByComponentUId(UniqueId, Prelude.Some(_initModification)));

        return true;
    }
    
    // ReSharper disable once MethodHidesBaseMethod
    public Task Send(object message) => _self.Send(message);

    public StopWaiting Stop() => _self.Stop();

    public string Name => _self.Name;

    /// <summary>
    /// With no argument the current Title is reused. For example "Main" becomes "Main*" while
    /// modified, and "Main*" becomes "Main" once unmodified; a title already in the right state is
    /// left as is.
    /// </summary>
    internal void UpdateTitle(string? newTitle = null)
    {
        newTitle ??= Title;

        var hasEditStar = newTitle.EndsWith(EditStar);

        if (IsModified())
        {
            if (!hasEditStar)
            {
                newTitle += EditStar;
            }
        }
        else
        {
            if (hasEditStar)
            {
                newTitle = newTitle[..^1];
            }
        }

        Title = newTitle;
    }
    
    /// <summary>
    /// Case-insensitive comparison under the invariant culture; two nulls count as equal.
    /// </summary>
    private static bool EqualsProgramNames(string? a, string? b) => string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
}
