/*
 * Obsolete command naming a list and a user, paired with a handler that does nothing, so
 * dispatching it has no effect. The parameterless constructor's obsolete mark is only a warning.
 */
using System;
using JetBrains.Annotations;
using TaskManager.Common;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MarkIssuesListAsSeen : Command
{
    // serialization ctor
    [Obsolete("Only for backward compatibility", false)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public MarkIssuesListAsSeen() { }

    public string ListName { get; set; }
    public Id<User> UserId { get; set; }
}

[UsedImplicitly]
public class MarkIssuesListAsSeenHandler : IHandleCommand<MarkIssuesListAsSeen>
{
    public void Handle(MarkIssuesListAsSeen command)
    {
        // do nothing
    }
}
