/*
 * Tests whether a task links to any of a given set of program names.
 */
using AgentModel;

using System.Linq;

using FunctionalProgramming;

using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Application.Domain;

/// <summary>
/// Спецификация, которая проверяет наличие задачи, содержащей хотя бы
/// одну заданную пользователем программу.
/// </summary>
internal class AtLeastOneProgramToTaskBelongingSpecification : ISpecification<TaskAggregate>
{
    private readonly FList<ProgramName> _programNames;

    internal AtLeastOneProgramToTaskBelongingSpecification(FList<ProgramName> programNames)
    {
        _programNames = programNames;
    }

    public bool IsSatisfied(TaskAggregate task)
    {
        // Returns true as soon as any given name matches any link's ProgramName. With an empty
        // name list the result is always false.
        return _programNames.Any(name => task.LinkedPrograms.Any(link => link.ProgramName == name));
    }
}
