/*
 * POST workgroups/{workgroupId}/avatar queues an avatar upload for that workgroup from a local
 * source path. It answers 202 once the path is queued.
 */
using TaskManager.Application.Users.Avatars;
using TaskManager.Client.Api;
using TaskManager.Common;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.Local.Api.Workgroups.Model;
using Microsoft.AspNetCore.Mvc;

namespace TaskManager.Local.Api.Workgroups;

[Route("workgroups/{workgroupId}/avatar")]
public class WorkgroupAvatarController : UserSpecificController
{
    private readonly IUploadAvatarsQueue _uploadAvatarsQueue;

    public WorkgroupAvatarController(IUploadAvatarsQueue uploadAvatarsQueue, IDispatchCommand commands)
    {
        _uploadAvatarsQueue = uploadAvatarsQueue;
    }

    [HttpPost]
    public async Task<ActionResult> UploadAvatar(Id<Workgroup> workgroupId, UploadWorkgroupAvatarModel model)
    {
        // The route id is bound as Id<Workgroup>, and its Value is passed with the path to the
        // upload queue.
        await _uploadAvatarsQueue.PushForWorkgroupAsync(workgroupId.Value, model.SourcePath);

        return Accepted();
    }
}
