/*
 * Sends an invitation from the current user to an email address, either adding a new invitation or
 * re-sending a stored one.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Users.Models;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Users;

[Route("users/invitations")]
public class UsersInvitationsController(IUsersInvitationsRepository usersInvitations) : UserSpecificController
{
    [HttpPut]
    public async Task<ActionResult> InviteUser(UserInvitationModel invitation)
    {
        // Invitations are looked up by inviting user and email. Inviting the same address twice
        // therefore updates the stored invitation through SendAgain instead of adding a duplicate.
        var savedInvitation = await usersInvitations.GetByEmail(UserId, invitation.Email);
        if (savedInvitation is null)
        {
            await usersInvitations.Add(new UserInvitation(UserId, invitation.Email));
        }
        else
        {
            await usersInvitations.Update(savedInvitation.SendAgain());
        }

        return Ok();
    }
}
