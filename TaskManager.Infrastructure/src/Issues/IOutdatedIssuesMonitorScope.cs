/*
 * Declares a disposable scope supplying a read model, a command dispatcher and a user local-time
 * service. Unlike IDelayedIssuesScope, it offers no issues repository.
 */
using System;
using TaskManager.Common.Date;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Issues;

public interface IOutdatedIssuesMonitorScope : IDisposable
{
    IReadModel GetReadModel();

    IDispatchCommand GetCommandsDispatcher();

    IHandleUserLocalTime GetUserTimeService();
}
