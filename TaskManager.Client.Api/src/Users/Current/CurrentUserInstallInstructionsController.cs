/*
 * Lets the current user request install instructions for another device category by dispatching
 * RequestOtherDeviceInstallInstructions. It answers 400 with the model errors when binding fails,
 * for example when Category is missing.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Users.Models;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Users.Current;

[Route("users/current/install-instructions")]
public class CurrentUserInstallInstructionsController(IDispatchCommand commandsBus) : UserSpecificController
{
    [HttpPost("request")]
    public async Task<IActionResult> RequestInstructions(InstallInstructionsRequestModel request)
    {
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        await commandsBus.SendAsync(new RequestOtherDeviceInstallInstructions(UserId, request.Category));

        return Ok();
    }
}
