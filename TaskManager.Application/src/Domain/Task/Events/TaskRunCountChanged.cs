/*
 * Domain event with no data, signalling that a task's run count changed.
 */
using System.Text.Json.Serialization;
using AgentModel;

namespace TaskManager.Application.Domain.Task.Events;

internal sealed class TaskRunCountChanged : DomainEvent;
