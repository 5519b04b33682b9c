/*
 * Exposes an HTTP DELETE endpoint that dismisses one balloon notification for the calling user by
 * publishing a dismiss message on the bus.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;

namespace TaskManager.Local.Api.BalloonNotifications;

[Route("balloonNotifications")]
public class BalloonNotificationsController : UserSpecificController
{
    private readonly IPublishMessage _messageBus;

    public BalloonNotificationsController(IPublishMessage messageBus)
    {
        _messageBus = messageBus;
    }
    
    /// <summary>
    /// Remove alert
    /// </summary>
    /// <remarks>Remove alert</remarks>
    /// <param name="id">ID of the alert to remove</param>
    [HttpDelete("{id}")]
    public ActionResult Delete(long id)
    {
        // UserId comes from the UserSpecificController base and is cast to string for the message.
        // The endpoint answers 204 No Content once the message is published.
        _messageBus.Publish(new DismissBalloonNotificationByIdMessage((string)UserId, id));
        return NoContent();
    }
}
