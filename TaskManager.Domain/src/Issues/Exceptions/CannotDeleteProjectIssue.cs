/*
 * Invalid-operation error with a fixed message refusing deletion of an issue attached to a
 * project.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CannotDeleteProjectIssue : InvalidOperation
{
    public CannotDeleteProjectIssue() 
        : base("Cannot delete issue attached to project")
    {
    }
}
