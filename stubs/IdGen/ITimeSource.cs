// Stand-in for the IdGen package (not served here): only the members this program calls.
namespace IdGen;

/// <summary>
/// Counts ticks of TickDuration since Epoch.
/// </summary>
public interface ITimeSource
{
    DateTimeOffset Epoch { get; }
    TimeSpan TickDuration { get; }
    long GetTicks();
}
