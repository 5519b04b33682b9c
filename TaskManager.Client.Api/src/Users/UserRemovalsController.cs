/*
 * Starts removal of the current user's account. It records the removal request first and then
 * queues destruction of the user's profile, so a throw from the first step means the profile is
 * never queued. It answers 202 Accepted.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.UserRemovals;
using TaskManager.Infrastructure.Profiles.Disposal;

namespace TaskManager.Client.Api.Users;

[Route("users/current/removal/requests")]
public class UserRemovalsController(
    IRequestUserRemoval userRemoval,
    IUserProfilesDestructionQueue profilesDestructionQueue) : UserSpecificController
{
    [HttpPut]
    public async Task<ActionResult> RequestUserRemoval()
    {
        await userRemoval.RequestRemoval(UserId);

        await profilesDestructionQueue.EnqueueUserProfileDestruction(UserId);

        return Accepted();
    }
}
