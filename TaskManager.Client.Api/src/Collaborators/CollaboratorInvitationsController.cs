/*
 * Exposes invitation endpoints for the user named in the route. Each one turns the request into a
 * command sent through the command dispatcher and returns no body. One POST route accepts requests
 * but sends nothing.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using TaskManager.Application.Collaborators;
using TaskManager.Client.Api.Collaborators.Models;
using TaskManager.Client.Api.Users;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Collaborators;

[Route("collaborators/{userId}/invitations")]
public class CollaboratorInvitationsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public CollaboratorInvitationsController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    [HttpPost]
    public async Task InviteCollaborator(Id<User> userId, [FromBody] InviteModel? model)
    {
        // The invite body is optional: a null model gives a null Language on the command.
        await _commands.SendAsync(new InviteCollaborator
        {
            CollaboratorUserId = userId,
            Language = model?.Language
        });
    }

    /// <summary>
    /// The route still binds userId and the body, but the method ignores both and dispatches
    /// nothing.
    /// </summary>
    [System.Obsolete("Left for backward compatibility")]
    [HttpPost("assignee")]
    public void InviteAssignee(Id<User> userId, [FromBody] InviteModel? model)
    {
    }

    [HttpPost("proposal/snooze")]
    public async Task IgnoreInvitationProposal(Id<User> userId)
    {
        // Snoozing needs only the route's user id; no body is read.
        await _commands.SendAsync(new SnoozeCollaboratorInvitation { CollaboratorUserId = userId });
    }
}
