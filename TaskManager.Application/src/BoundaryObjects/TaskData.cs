/*
 * Describes a task to create: its name, the id and path of its owning component, three typed
 * parameters and a cap on linked programs; every property must be set in the object initializer.
 */
using System.Collections.Immutable;

namespace TaskManager.Application.BoundaryObjects;

public class TaskData
{
    public required string Name { get; init; }
    
    public required Guid ComponentUId { get; init; }
    
    public required string ComponentPath { get; init; }
    
    public required TaskParameterData Priority { get; init; }
    
    public required TaskParameterData Period { get; init; }
    
    public required TaskParameterData RunCount { get;init; }
    
    public required int MaxProgramsCount { get; init; }
}
