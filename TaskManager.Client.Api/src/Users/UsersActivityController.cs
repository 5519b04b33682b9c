/*
 * Records when the current user was last active by sending UpdateUserActivity with the
 * client-supplied date. It answers 202 Accepted once the command has been dispatched.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.UsersEngagement;
using TaskManager.Client.Api.Users.Models;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Users;

[Route("users/current/activity")]
public class UsersActivityController(IDispatchCommand commands) : UserSpecificController
{
    [HttpPut]
    public async Task<ActionResult> RecordUserActivity(RecordUserActivityModel model)
    {
        await commands.SendAsync(new UpdateUserActivity
        {
            UserId = UserId,
            LastActivityDate = model.Date
        });

        return Accepted();
    }
}
