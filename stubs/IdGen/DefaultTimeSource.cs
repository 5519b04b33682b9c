// Stand-in for the IdGen package (not served here): only the members this program calls.
using System.Diagnostics;

namespace IdGen;

/// <summary>
/// Millisecond ticks since the epoch, read from a monotonic stopwatch started at the wall clock time.
/// </summary>
public class DefaultTimeSource : ITimeSource
{
    private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();
    private static readonly DateTimeOffset StartedAt = DateTimeOffset.UtcNow;

    public DefaultTimeSource(DateTimeOffset epoch)
    {
        Epoch = epoch;
    }

    public DateTimeOffset Epoch { get; }

    public TimeSpan TickDuration => TimeSpan.FromMilliseconds(1);

    public long GetTicks()
        => (StartedAt - Epoch + Stopwatch.Elapsed).Ticks / TickDuration.Ticks;
}
