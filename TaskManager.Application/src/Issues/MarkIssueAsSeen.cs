/*
 * Command with no data and only a protected deserialization constructor; its handler performs no
 * work.
 */
using JetBrains.Annotations;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MarkIssueAsSeen : Command
{
    // serialization ctor
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    protected MarkIssueAsSeen() { }
}
