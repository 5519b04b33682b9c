/*
 * Invalid-permissions error with a fixed message demanding an issue collaborator.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueCollaboratorRequired : InvalidPermissions
{
    public IssueCollaboratorRequired()
        : base("Issue collaborator required")
    {
    }
}
