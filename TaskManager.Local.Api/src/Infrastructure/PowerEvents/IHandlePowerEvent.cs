/*
 * Contract for reacting to a single system power event.
 */
namespace TaskManager.Local.Api.Infrastructure.PowerEvents;

interface IHandlePowerEvent
{
    void Handle(PowerEvent powerEvent);
}
