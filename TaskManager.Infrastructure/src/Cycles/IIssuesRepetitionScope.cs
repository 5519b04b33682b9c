/*
 * A disposable scope that hands out the read model, the command dispatcher, the cycles and issues
 * repositories, and the user local-time service. Callers dispose the scope once they are finished
 * with all of these.
 */
using TaskManager.Application.Issues;
using TaskManager.Common.Date;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Cycles;

public interface IIssuesRepetitionScope : IDisposable
{
    IReadModel GetReadModel();
    IDispatchCommand GetCommandsDispatcher();
    ICyclesRepository GetCyclesRepository();
    IIssuesRepository GetIssuesRepository();
    IHandleUserLocalTime GetUserTimeService();
}
