/*
 * Declares a disposable scope that hands out what a delayed-issues pass uses: a read model, a
 * command dispatcher, an issues repository and a user local-time service. Callers dispose the
 * scope once they are done with it.
 */
using System;
using TaskManager.Application.Issues;
using TaskManager.Common.Date;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Issues;

public interface IDelayedIssuesScope : IDisposable
{
    IReadModel GetReadModel();

    IDispatchCommand GetCommandsDispatcher();

    IIssuesRepository GetIssuesRepository();

    IHandleUserLocalTime GetUserTimeService();
}
