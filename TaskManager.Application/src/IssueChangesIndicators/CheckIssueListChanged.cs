/*
 * Obsolete command kept for backward compatibility. It holds an issue id and a collaborator user
 * id, and its private constructor blocks creation with new from outside.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueChangesIndicators;

[Obsolete("Left for backward compatibility")]
public class CheckIssueListChanged : Command
{
    private CheckIssueListChanged()
    {
    }

    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> CollaboratorId { get; set; }
}
