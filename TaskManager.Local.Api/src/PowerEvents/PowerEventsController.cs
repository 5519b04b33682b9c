/*
 * Anonymous, API-version-neutral PUT at power-events. It turns the posted event name into a
 * PowerEvent, emits it to IPowerEventsSource and answers 202 Accepted.
 */
using Microsoft.AspNetCore.Authorization;
using TaskManager.Local.Api.Infrastructure.PowerEvents;
using TaskManager.Local.Api.PowerEvents.Models;
using Microsoft.AspNetCore.Mvc;

namespace TaskManager.Local.Api.PowerEvents;

[ApiVersionNeutral]
[Route("power-events")]
[AllowAnonymous]
public class PowerEventsController : ControllerBase
{
    private readonly IPowerEventsSource _powerEventsSource;

    public PowerEventsController(IPowerEventsSource powerEventsSource)
    {
        _powerEventsSource = powerEventsSource;
    }

    [HttpPut]
    public ActionResult ReceiveEvent(PowerEventModel model)
    {
        // A missing Event fails the Required check and returns 400 with the model state.
        if (!ModelState.IsValid) return BadRequest(ModelState);

        // Matching is exact and case-sensitive. For example, "Suspend" or "sleep" maps to Unknown,
        // and Unknown is still emitted.
        var powerEvent = model.Event switch
        {
            "suspend" => PowerEvent.Suspend,
            "resume" => PowerEvent.Resume,
            "shutdown" => PowerEvent.Shutdown,
            _ => PowerEvent.Unknown
        };
        
        _powerEventsSource.EmitEvent(powerEvent);

        return Accepted();
    }
}
