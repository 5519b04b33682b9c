/*
 * Transient command that carries an issue id and the events to feed into that issue's
 * notifications; the constructor always sets removal during reversal.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueNotifications;

public class UpdateIssueNotifications : Command, ITransientCommand
{
    public Id<Issue> IssueId { get; set; }
    public IReadOnlyCollection<IEvent> Events { get; set; }
    public bool RemoveDuringReversal { get; private set; }

    public UpdateIssueNotifications()
    {
        RemoveDuringReversal = true;
    }
}
