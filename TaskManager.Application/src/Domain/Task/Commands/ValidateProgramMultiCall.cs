/*
 * Aggregate command with no data that asks for a check for programs that are called more than
 * once.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task.Commands;

internal class ValidateProgramMultiCall : AggregateCommand;
