/*
 * Declares an obsolete command for pinging an issue collaborator on a given date, with a handler
 * whose empty body makes dispatching it a no-op.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Application.IssuesPings;

[Obsolete("Left for backward compatibility")]
public class AutoPingIssueCollaborator : Command
{
    public Id<Issue> IssueId { get; set; } = default!;
    public Id<User> PingedUserId { get; set; } = default!;
    
    public DateTime PingDate { get; set; }
}

[Obsolete("Left for backward compatibility")]
public class AutoPingIssueCollaboratorHandler : IHandleCommand<AutoPingIssueCollaborator>
{
    public void Handle(AutoPingIssueCollaborator command)
    {

    }
}
