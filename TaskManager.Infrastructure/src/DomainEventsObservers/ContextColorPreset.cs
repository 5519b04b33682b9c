namespace TaskManager.Infrastructure.DomainEventsObservers;

/// <summary>
/// Colour presets of a context's details view; None is preset 0, the default grey that a context
/// keeps until a colour is set.
/// </summary>
public enum ContextColorPreset
{
    None = 0
}
