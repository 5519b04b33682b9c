/*
 * Routes editor commands and program events for the task plugin to the matching application
 * services. Each private Handle overload takes one message type, unpacks its fields and forwards
 * them to one service, usually with the command header's return channel so that service can reply
 * to the sender. HandleReturnAddressCommand can wrap such a handler so that an exception becomes a
 * SystemErrorResult sent back on that channel. The only state is the readonly service and parser
 * references, and no handler depends on another having run first.
 */
using EditorModule.MessageSystem;
using UniformResourceName;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;
using TargetParser;
using EditorModule.Messages.CommandResults;
using FunctionalProgramming;
using TaskManager.Application;
using TaskManager.Application.Messages.Serializer;
using EditorModule.Messages.Commands.OnlineMode;
using DisableOnlineModeCommand = EditorModule.Messages.Commands.DisableOnlineModeCommand;


namespace TaskManager.Infrastructure.Adapters;

public sealed class TaskMessageAdapter : MessageConsumer
{
    /// <summary>
    /// One service per kind of message, so a change to one message's behaviour stays inside a
    /// single service and its Handle overload.
    /// </summary>
    private readonly IResetAllService _resetAllService;
    private readonly IAddNewTaskService _addNewTaskService;
    private readonly ISaveTaskService _saveTaskService;
    private readonly IRenameTaskService _renameTaskService;
    private readonly IRemoveTaskService _removeTaskService;
    private readonly IRemoveProgramService _removeProgramService;
    private readonly IAddNewProgramService _addNewProgramService;
    private readonly ILinkProgramsToTaskService _linkProgramsToTaskService;
    private readonly IRenameProgramService _renameProgramService;
    private readonly IOpenTaskFromFileService _openTaskFromFileService;
    /// <summary>
    /// Turns a create command's target component content into the serialized hierarchy that
    /// TaskTranslator.From consumes.
    /// </summary>
    private readonly ITargetParser _parser;
    private readonly IBuildTaskService _buildTaskService;
    private readonly IRollbackTaskChangesService _rollbackTaskChangesService;
    private readonly IUnlinkProgramFromTaskService _unlinkProgramFromTaskService;
    private readonly IVerifyTaskService _verifyTaskService;

    /// <summary>
    /// Passes the return channel so the verify service can report its result to the sender.
    /// </summary>
    private Task Handle(VerifyComponentCommand c) => 
        _verifyTaskService.Verify(c.ComponentUId, c.Header.ReturnChannel);

    /// <summary>
    /// Wraps a handler so a failure is reported to the sender's return channel as a
    /// SystemErrorResult rather than surfacing only as a faulted task.
    /// </summary>
    private static Func<T, Task> HandleReturnAddressCommand<T>(Func<T, Task> handle) where T : ReturnAddressCommand =>
        message => Prelude.TryCatch(() => handle(message))
            .MatchError(ex => message.Header.ReturnChannel.Send(new SystemErrorResult(ex)).AsTask());

    /// <summary>
    /// Exactly one file name is accepted: with none, SingleOrDefault returns null and the throw
    /// fires; with several, SingleOrDefault throws InvalidOperationException itself. The whole
    /// header goes into the request, and the command's component UId becomes the new component's
    /// name.
    /// </summary>
    private Task Handle(OpenComponentFromFileCommand c) => 
        _openTaskFromFileService.Handle(new Deserialize(
            returnChanel: c.Header,
            deserializeFilePath: c.FileNames.SingleOrDefault() ?? throw new InvalidOperationException(),
            newComponentName: c.ComponentUId));

    /// <summary>
    /// Program names and execution order are forwarded together, unchanged, alongside the task's
    /// UId.
    /// </summary>
    private Task Handle(LinkProgramsToTaskCommand c) => 
        _linkProgramsToTaskService.LinkBy(
            c.TaskComponentUId, 
            c.ProgramNames,
            c.ProgramsExecutionOrder,
            c.Header.ReturnChannel);

    /// <summary>
    /// No return channel is passed here, so the rollback service gets nowhere to reply to the
    /// sender.
    /// </summary>
    private Task Handle(RollbackComponentChangesCommand c) =>
        _rollbackTaskChangesService.RollbackBy(c.ComponentUId);

    private Task Handle(UnlinkProgramFromTaskCommand c) => 
        _unlinkProgramFromTaskService.UnlinkBy(
            programName: c.ProgramName,
            programExecutionOrder: c.ProgramExecutionOrder,
            taskComponentUId: c.TaskComponentUId,
            returnChannel: c.Header.ReturnChannel);

    /// <summary>
    /// Program events carry no return channel use here, so add, remove and rename are forwarded
    /// without any way to answer a sender.
    /// </summary>
    private Task Handle(ProgramAddedEvent ev) => 
        _addNewProgramService.Add(ev.ComponentUId, ev.ProgramName);

    /// <summary>
    /// Removal and rename events carry only program names, so the services match programs by name
    /// across all tasks.
    /// </summary>
    private Task Handle(ProgramRemovedEvent ev) => 
        _removeProgramService.RemoveBy(ev.ProgramName);

    private Task Handle(ProgramNameChangedEvent ev) => 
        _renameProgramService.RenameBy(ev.OldName, ev.NewName);

    private Task Handle(RemoveComponentCommand c) => 
        _removeTaskService.RemoveBy(c.ComponentUId, c.Header.ReturnChannel);

    private Task Handle(RenameComponentCommand c) => 
        _renameTaskService
            .RenameBy(
                taskComponentUId: c.ComponentUId,
                newTaskName: c.NewName,
                returnChannel: c.Header.ReturnChannel);

    private Task Handle(CreateComponentCommand c)
    {
        // The create command must carry exactly one target component; its content is parsed into
        // the task hierarchy.
        var targetComponent = c.TargetComponents.SingleOrDefault() ?? throw new InvalidOperationException();
        // The task's file path is built under the component's folder, so a ComponentPath of "proj"
        // gives "proj" joined with the task manager catalog name by the platform's separator.
        return _addNewTaskService.AddNew(
            newTask: TaskTranslator.From(
                serializedHierarchy: _parser.ParseComponent(targetComponent.Content),
                parentName: c.ComponentName,
                parentUId: c.ComponentUId,
                filePath: Path.Combine(c.ComponentPath, Constants.TaskManagerCatalogName)),
            returnChannel: c.Header.ReturnChannel);
    }

    /// <summary>
    /// Resets the whole task repository rather than a single component.
    /// </summary>
    private Task Handle(ResetCommand c) => 
        _resetAllService.ResetTaskRepository(c.Header.ReturnChannel);

    private Task Handle(SaveComponentCommand arg) => 
        _saveTaskService.Save(arg.ComponentUId, arg.Header.ReturnChannel);

    /// <summary>
    /// Like open-from-file, the full header is wrapped in the request object instead of only its
    /// return channel.
    /// </summary>
    private Task Handle(BuildComponentCommand c) =>
        _buildTaskService.Handle(new BuildTask(
            returnChannel: c.Header,
            componentUId: c.ComponentUId));

    /// <summary>
    /// Built from the task plugin name, which keeps this consumer's URN apart from the task manager
    /// adapter's.
    /// </summary>
    public override Urn PluginUrn { get; } = Urn.FromNss(Constants.TaskPluginName);
}
