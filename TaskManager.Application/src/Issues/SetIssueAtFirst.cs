/*
 * Transient command naming an issue and a user; every instance is flagged for removal during
 * reversal.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssueAtFirst : Command, ITransientCommand
{
    public Id<Issue> IssueId { get; set; }

    public Id<User> UserId { get; set; }

    public SetIssueAtFirst()
    {
        // The setter is private and only this constructor sets it, so the flag is true on every
        // instance.
        RemoveDuringReversal = true;
    }

    public bool RemoveDuringReversal { get; private set; }
}
