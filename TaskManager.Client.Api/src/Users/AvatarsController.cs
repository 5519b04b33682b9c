/*
 * Serves avatar images by file name and picks a default avatar variant for a user. Downloads come
 * from the avatars proxy and are sent as PNG under any API version; the variant comes from the
 * selector and is returned as its string form.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.Users.Models;
using TaskManager.Common.Avatars;
using TaskManager.Domain.Users.Avatars;

namespace TaskManager.Client.Api.Users;

[Route("avatars")]
public class AvatarsController(
    IAvatarsProxy avatarsProxy,
    ISelectAvatarVariant avatarVariantSelector) : UserSpecificController
{
    [ApiVersionNeutral]
    [HttpGet("{avatarFileName}")]
    public async Task<ActionResult> DownloadAvatar(string avatarFileName)
    {
        var avatar = await avatarsProxy.Get(avatarFileName);

        // A null from the proxy means no such avatar, so the client gets 404.
        if (avatar == null)
        {
            return NotFound();
        }

        return File(avatar, "image/png");
    }

    [HttpGet("variant/default")]
    public ActionResult GetDefaultAvatarVariant([FromQuery] GetDefaultAvatarVariantModel model)
    {
        var variant = avatarVariantSelector.Select(model.UserId, model.IsVirtualUser);

        return Ok(new
        {
            variant = variant.ToString()
        });
    }
}
