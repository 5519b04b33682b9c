/*
 * Immutable carrier of one program's data across the application boundary: its name, its position
 * in the order, an optional error message and title, and its image bytes, all fixed at
 * construction.
 */
using System.Collections.Immutable;
using FunctionalProgramming;
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.BoundaryObjects;

public sealed class ProgramData(
    string name, 
    Option<string> errorMessage, 
    Option<string> errorTitle, 
    int order, 
    ImmutableArray<byte> image)
{
    public string Name { get; } = name;
    
    public int Order { get; } = order;

    public Option<string> ErrorMessage { get; } = errorMessage;
    
    public Option<string> ErrorTitle { get; } = errorTitle;
    
    public ImmutableArray<byte> Image { get; } = image;
}
