/*
 * Serves persistent notifications under the persistent-notifications route. GET queries the read
 * model, and DELETE with an id dispatches a dismiss command tagged with the controller's UserId.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.UserNotifications;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Notifications;
using TaskManager.EventSourcing.Commands;
using TaskManager.ReadModel.PersistentNotifications;

namespace TaskManager.Client.Api.PersistentNotifications;

[Route("persistent-notifications")]
public class PersistentNotificationsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;
    private readonly IReadModel _readModel;

    public PersistentNotificationsController(IDispatchCommand commands, IReadModel readModel)
    {
        _commands = commands;
        _readModel = readModel;
    }

    [HttpGet]
    public async Task<IActionResult> Get()
    {
        // Only a null query result becomes 404; an empty but non-null result still returns 200.
        var notifications = await _readModel.Query(new PersistentNotificationsQuery());
        return notifications is null ? NotFound() : Ok(notifications);
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Dismiss(Id<UserNotification> id)
    {
        // Answers 202 with no body once SendAsync completes, and discards SendAsync's result.
        await _commands.SendAsync(new DismissUserNotification(id, UserId));
        return Accepted();
    }
}
