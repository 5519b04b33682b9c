/*
 * Transient command asking to dismiss all notifications of an issue; its constructor marks it for
 * removal during reversal.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class RemoveIssueNotifications : Command, ITransientCommand
{
    public Id<Issue> IssueId { get; set; }
    public bool RemoveDuringReversal { get; private set; }

    public RemoveIssueNotifications()
    {
        RemoveDuringReversal = true;
    }
}
