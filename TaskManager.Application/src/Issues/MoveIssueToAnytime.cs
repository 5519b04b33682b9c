/*
 * Command asking to move an issue to anytime for an editor, with the time of the move; it
 * supersedes MarkIssueAsActive.
 */
using System;
using JetBrains.Annotations;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MoveIssueToAnytime : Command
{
    public Id<User> EditorId { get; set; }
    public Id<Issue> IssueId { get; set; }
    public DateTime MarkedAt { get; set; }

    // serialization ctor
    // ReSharper disable once UnusedMember.Global
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public MoveIssueToAnytime() { }
}
