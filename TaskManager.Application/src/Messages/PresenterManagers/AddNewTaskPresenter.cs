/*
 * Immutable message that describes a task to add for a component. Its settings are kept as
 * unparsed strings, along with its programs and the run-count limiter flag.
 */
using System;

using AgentModel.Contract;

using FunctionalProgramming;

using TaskManager.Application.BoundaryObjects;

namespace TaskManager.Application.Messages.PresenterManagers;

public sealed class AddNewTaskPresenter
{
    /// <summary>
    /// Sender is optional and defaults to null when a caller omits it.
    /// </summary>
    public AddNewTaskPresenter(
        Guid componentUId,
        string taskName,
        string priority,
        string period,
        string runCount,
        FList<ProgramData> programs,
        bool isRunCountLimiterEnabled,
        IAgent sender = null!)
    {
        // Arguments are stored as given; no parsing or checks happen here.
        ComponentUId = componentUId;
        TaskName = taskName;
        Priority = priority;
        Period = period;
        RunCount = runCount;
        Programs = programs;
        IsRunCountLimiterEnabled = isRunCountLimiterEnabled;
        Sender = sender;
    }

    public Guid ComponentUId { get; }

    public string TaskName { get; }

    public string Priority { get; }

    public string Period { get; }

    public string RunCount { get; }

    public bool IsRunCountLimiterEnabled { get; }

    public FList<ProgramData> Programs { get; }

    public IAgent Sender { get; }
}
