/*
 * Defines the power event kinds, with Unknown as zero, and a contract to emit them.
 */
namespace TaskManager.Local.Api.Infrastructure.PowerEvents;

public enum PowerEvent
{
    Unknown = 0,
    Suspend,
    Resume,
    Shutdown
}

public interface IPowerEventsSource
{
    void EmitEvent(PowerEvent powerEvent);
}
