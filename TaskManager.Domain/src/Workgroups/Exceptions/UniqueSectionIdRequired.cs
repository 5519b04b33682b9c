/*
 * Thrown when the predefined active and completed ids match, or when a custom section id has been
 * used before.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class UniqueSectionIdRequired : InvalidOperation
{
    public UniqueSectionIdRequired() 
        : base("Unique section id required")
    {
    }
}
