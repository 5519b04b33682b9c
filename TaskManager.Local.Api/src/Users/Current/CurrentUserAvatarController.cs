/*
 * Endpoints for the current user's avatar. POST queues an upload from a local source path. POST
 * variant dispatches SetUserAvatarVariant for the user id that UserSpecificController supplies.
 * Both answer 202 once the queue push or the command dispatch has finished.
 */
using TaskManager.Application.Users;
using TaskManager.Application.Users.Avatars;
using TaskManager.Client.Api;
using TaskManager.Client.Api.Users.Models;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using Microsoft.AspNetCore.Mvc;

namespace TaskManager.Local.Api.Users.Current;

[Route("users/current/avatar")]
public class CurrentUserAvatarController : UserSpecificController
{
    private readonly IUploadAvatarsQueue _uploadAvatarsQueue;
    private readonly IDispatchCommand _commands;

    public CurrentUserAvatarController(IUploadAvatarsQueue uploadAvatarsQueue, IDispatchCommand commands)
    {
        _uploadAvatarsQueue = uploadAvatarsQueue;
        _commands = commands;
    }

    [HttpPost]
    public async Task<ActionResult> UploadAvatar(UploadAvatarModel model)
    {
        // Only the path is queued here; the upload itself happens later, outside this request.
        await _uploadAvatarsQueue.PushForUserAsync(model.SourcePath);

        return Accepted();
    }

    [HttpPost("variant")]
    public async Task<ActionResult> SelectAvatarVariant(SelectAvatarModel model)
    {
        // The user id comes from the base controller, not from the request body.
        await _commands.SendAsync(new SetUserAvatarVariant() { UserId = UserId, VariantName = model.VariantName });
        return Accepted();
    }
}
