/*
 * Dismisses one of the current user's notifications by dispatching a DismissUserNotification
 * command for the id in the route, and replies 202 Accepted once the command is sent.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.UserNotifications;
using TaskManager.Common;
using TaskManager.Domain.Notifications;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.UserNotifications;

[Route("user-notifications")]
public class UserNotificationsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public UserNotificationsController(
        IDispatchCommand commands)
    {
        _commands = commands;
    }

    [HttpPut("{id}/dismissals")]
    public async Task<IActionResult> Dismiss(Id<UserNotification> id)
    {
        await this._commands.SendAsync(new DismissUserNotification(id, this.UserId));

        return this.Accepted();
    }
}
