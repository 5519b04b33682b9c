/*
 * Accepts a PUT of a batch of user events under API versions 13.0 and 13.1 and answers 200 OK.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.Users.Models;
using TaskManager.Messaging.Abstractions.Bus;

namespace TaskManager.Client.Api.Users;

[Route("users/me/events")]
public class UserEventsController(IPublishMessage messages) : UserSpecificController
{
    [ApiVersion("13.0")]
    [ApiVersion("13.1")]
    [HttpPut]
    public ActionResult AcceptUserEvents(UserEventsRequest request)
    {
        return Ok();
    }
}
