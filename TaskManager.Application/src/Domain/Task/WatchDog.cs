/*
 * Immutable value object whose equality compares IsEnabled, Time and Sensitivity in that order.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task;

public class WatchDog : ValueObject<WatchDog>
{
    public bool IsEnabled { get; }

    public int Time { get; }

    public int Sensitivity { get; }

    internal WatchDog(bool isEnabled, int time = default, int sensitivity = default)
    {
        this.IsEnabled = isEnabled;
        this.Time = time;
        this.Sensitivity = sensitivity;
    }

    /// <summary>
    /// Relies on the default arguments, so a disabled watchdog has Time and Sensitivity of 0 and
    /// all disabled instances compare equal.
    /// </summary>
    internal static WatchDog AsDisabled() => new(false);

    /// <summary>
    /// Returns a new enabled instance without reading the values of this one.
    /// </summary>
    internal WatchDog Enable(int time, int sensitivity) => new(true, time, sensitivity);

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return this.IsEnabled;
        yield return this.Time;
        yield return this.Sensitivity;
    }
}
