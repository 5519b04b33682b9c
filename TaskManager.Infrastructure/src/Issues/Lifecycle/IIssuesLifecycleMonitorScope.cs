/*
 * Declares a disposable scope providing a command dispatcher and a user local-time handler for
 * lifecycle monitoring.
 */
using System;
using TaskManager.Common.Date;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Issues.Lifecycle;

public interface IIssuesLifecycleMonitorScope : IDisposable
{
    IDispatchCommand GetCommandsDispatcher();

    IHandleUserLocalTime GetUserLocalTimeHandler();
}
