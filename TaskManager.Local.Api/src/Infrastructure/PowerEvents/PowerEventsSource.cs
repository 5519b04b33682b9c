/*
 * Passes each emitted power event to every injected handler in turn, synchronously and in
 * enumeration order; an exception from one handler stops delivery to those after it.
 */
using System.Collections.Generic;

namespace TaskManager.Local.Api.Infrastructure.PowerEvents;

class PowerEventsSource : IPowerEventsSource
{
    private readonly IEnumerable<IHandlePowerEvent> _powerEventsHandlers;

    public PowerEventsSource(IEnumerable<IHandlePowerEvent> powerEventsHandlers)
    {
        _powerEventsHandlers = powerEventsHandlers;
    }

    public void EmitEvent(PowerEvent powerEvent)
    {
        foreach (var h in _powerEventsHandlers)
            h.Handle(powerEvent);
    }
}
