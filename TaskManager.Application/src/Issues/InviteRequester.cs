/*
 * Obsolete command for inviting a new requester to an issue, carrying the editor, the new
 * requester's user id, display names, email and avatar data. It implements IChangeRequesterCommand
 * and keeps a parameterless constructor for deserialization.
 */
using System;
using JetBrains.Annotations;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

[Obsolete]
public class InviteRequester : Command, IChangeRequesterCommand
{
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
    public Id<Domain.Users.User> NewRequesterId { get; set; }
    public string NewRequesterDisplayName { get; set; }
    public string NewRequesterOriginalDisplayName { get; set; }
    public string NewRequesterEmailAddress { get; set; }
    public string NewRequesterAvatarPath { get; set; }
    public string NewRequesterAvatarVariant { get; set; }

    // serialization ctor
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public InviteRequester() { }
}
