/*
 * Resets the task manager, task and program repositories. A transactional RepositoryReseted
 * handler is passed inside each ResetRepository message, and that handler reports SuccessfulResult
 * on the caller's channel.
 */
using AgentModel;
using EditorModule.MessageSystem;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Events;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages.Repositories;
using static FunctionalProgramming.Prelude;

namespace TaskManager.Application;

internal sealed class ResetAllService : IResetAllService
{
    private readonly IRepositoryAgent<Domain.TaskManager> _taskManagerRepo;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepo;
    private readonly IRepositoryAgent<Program> _programRepo;
    private readonly IDomainHandlers _domainHandlers;

    public ResetAllService(IRepositoryAgent<Domain.TaskManager> taskManagerRepo,
        IRepositoryAgent<TaskAggregate> taskRepo,
        IRepositoryAgent<Program> programRepo,
        IDomainHandlers domainHandlers)
    {
        _taskManagerRepo = taskManagerRepo;
        _programRepo = programRepo;
        _domainHandlers = domainHandlers;
        _taskRepo = taskRepo;
    }

    public Task ResetTaskManagerRepository(IMessageChannel<SuccessfulResult> returnChannel)
    {
        // The handler is registered before the reset message is sent and travels with it, so the
        // success reply comes from the repository's reset event and not from sending the message.
        return Some(_domainHandlers.RegisterTransactionalHandler<RepositoryReseted>(_ =>
                returnChannel.Send(SuccessfulResult.Instance).AsTask()))
            .Tap(handler => _taskManagerRepo.Send(new ResetRepository(handler)))
            .Ignore();
    }

    public Task ResetTaskRepository(IMessageChannel<SuccessfulResult> returnChannel)
    {
        // The task and program repositories share one handler, and the trigger is built with a
        // count of 2 to match them, so one success reply is tied to both resets; the two reset
        // messages are sent concurrently.
        return Some(Trigger.CreateByCount(2, () => returnChannel.Send(SuccessfulResult.Instance).AsTask()))
            .Map(trigger =>
                _domainHandlers.RegisterTransactionalHandler<RepositoryReseted>(_ =>
                    trigger.Signal()))
            .Tap(handler => Task.WhenAll(
                _taskRepo.Send(new Messages.Repositories.ResetRepository(handler)),
                _programRepo.Send(new Messages.Repositories.ResetRepository(handler))
            ))
            .Ignore();
    }
}
