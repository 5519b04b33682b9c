/*
 * A delay that expires once a given moment has passed, with value equality on that moment.
 */
using System;

namespace TaskManager.Domain;

public class TimeBasedDelay : Delay, IEquatable<TimeBasedDelay>
{
    public TimeBasedDelay() { }
    
    public TimeBasedDelay(int year, int month, int day) : this(new DateTime(year, month, day)) { }

    public TimeBasedDelay(DateTime delayTo)
    {
        DelayTo = delayTo;
    }

    public DateTime DelayTo { get; protected set; }

    public override string DelayType => "TimeBased";

    /// <summary>
    /// The comparison is strict, so a delay whose DelayTo equals compareTo is not yet outdated.
    /// </summary>
    public override bool IsOutdated(DateTime compareTo) =>
        DelayTo < compareTo;

    public bool Equals(TimeBasedDelay? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return DelayTo.Equals(other.DelayTo);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires the exact runtime type, so an instance of a derived type never equals a plain
        // TimeBasedDelay through this overload.
        if (obj.GetType() != GetType()) return false;
        return Equals((TimeBasedDelay) obj);
    }

    /// <summary>
    /// Hashes DelayTo only, which matches the field both Equals overloads compare.
    /// </summary>
    public override int GetHashCode() => DelayTo.GetHashCode();
}
