/*
 * Obsolete command to make an issue active, replaced by MoveIssueToAnytime. Its handler uses
 * MarkedAt when given and the current application time otherwise; setters are protected.
 */
using System;
using JetBrains.Annotations;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MarkIssueAsActive : Command
{
    public Id<User> EditorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public DateTime? MarkedAt { get; protected set; }

    [Obsolete("Use MoveIssueToAnytime")]
    // serialization ctor
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    private MarkIssueAsActive() { }
}
