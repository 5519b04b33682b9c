/*
 * Command naming an issue and an editor, plus a handler that accepts it and does no work, so
 * dispatching it changes no state.
 */
namespace TaskManager.Application.Issues;

using TaskManager.Common;
using System;
using EventSourcing.Commands;
using Domain.Issues;
using Domain.Users;

[Obsolete]
public class RejectRequester : Command
{
    public Id<Issue> Id { get; set; }

    public Id<User> EditorId { get; set; }
}

[Obsolete]
public class RejectRequesterHandler : IHandleCommand<RejectRequester>
{
    public void Handle(RejectRequester command)
    {
    }
}
