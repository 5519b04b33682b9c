/*
 * Records that a review prompt was shown to the current user by dispatching a LogReviewPrompted
 * command stamped with the current UTC application time. The response is built from the dispatched
 * command's id through CommandAccepted.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.UsersEngagement;
using TaskManager.Client.Api.UserEngagement.Models;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.UserEngagement;

[Route("users/current/engagement")]
public class UserEngagementController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public UserEngagementController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    [HttpPut("review-prompt/showed")]
    public async Task<ActionResult> LogReviewPrompted(ReviewPromptedModel model)
    {
        // A missing body is tolerated, and device and platform are then sent as null.
        string commandId = await _commands.SendAsync(new LogReviewPrompted
        {
            UserId = this.UserId,
            PromptDate = ApplicationTime.UtcNow,
            DeviceUuid = model?.DeviceUuid,
            AppPlatform = model?.AppPlatform
        });

        return this.CommandAccepted(commandId);
    }
}
