/*
 * Base for controllers that act for the calling user, caching that user's id and shaping
 * responses: 202 Accepted pointing at jobs/{commandId}, or status 299 for deprecated calls.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Identity;

namespace TaskManager.Client.Api;

public class UserSpecificController : ControllerBase
{
    private Id<User>? _userId;

    protected Id<User> UserId
    {
        get
        {
            // The request is read only on first access; later reads on the same controller
            // instance reuse the cached id.
            if (!_userId.HasValue)
                _userId = Request.GetUserId();

            return _userId.Value;
        }
    }

    /// <summary>
    /// Deprecated (299)
    /// </summary>
    protected ActionResult Deprecated()
    {
        return StatusCode(299, "Deprecated");
    }

    protected ActionResult CommandAccepted(string commandId)
    {
        return CommandAccepted(commandId, data: null);
    }

    protected ActionResult CommandAccepted(string commandId, object? data)
    {
        return Accepted($"jobs/{commandId}", data);
    }
}
