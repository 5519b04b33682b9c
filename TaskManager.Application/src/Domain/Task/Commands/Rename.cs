/*
 * Public aggregate command carrying a new task name and a new file name together.
 */
using System.Text.Json.Serialization;
using AgentModel;

namespace TaskManager.Application.Domain.Task.Commands;

public sealed class Rename(string newTaskName, string newFileName) : AggregateCommand
{
    public string NewTaskName { get; } = newTaskName;
    
    public string NewFileName { get; } = newFileName;
}
