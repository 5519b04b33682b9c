/*
 * Transient command asking to advance an issue's lifecycle stage for an editor at a given time.
 * RemoveDuringReversal is set through the public constructor, while the protected parameterless
 * one leaves it false.
 */
using System;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MoveIssueLifecycleToNextStage : Command, ITransientCommand
{
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
    public DateTime RequestedAt { get; set; }
    public bool RemoveDuringReversal { get; set; }
    
    public MoveIssueLifecycleToNextStage(bool removeDuringReversal) : this()
    {
        RemoveDuringReversal = removeDuringReversal;
    }
    
    protected MoveIssueLifecycleToNextStage() { }
}
