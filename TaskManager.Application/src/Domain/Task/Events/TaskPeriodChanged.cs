/*
 * Domain event with no data, signalling that a task's period changed.
 */
using System.Text.Json.Serialization;
using AgentModel;

namespace TaskManager.Application.Domain.Task.Events;

internal class TaskPeriodChanged : DomainEvent;
