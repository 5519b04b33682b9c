/*
 * Declares an obsolete command whose handler has an empty body, so dispatching it returns without
 * loading or saving anything.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Application.Issues;

[Obsolete]
public class AcceptRequester : Command
{
    public Id<Issue> Id { get; set; } = default!;
    public Id<User> EditorId { get; set; } = default!;
}

[Obsolete]
public class AcceptRequesterHandler : IHandleCommand<AcceptRequester>
{
    public void Handle(AcceptRequester command)
    {

    }
}
