/*
 * A day number paired with a month offset, compared by value. Equals requires the same runtime
 * type, so a derived instance never equals a base one, and the hash combines both fields to match.
 */
using System;

namespace TaskManager.Domain.Cycles;

public class DayWithMonthShift
{
    public int Day { get; set; }
    public int MonthsShift { get; set; }

    protected bool Equals(DayWithMonthShift other)
    {
        return Day == other.Day && MonthsShift == other.MonthsShift;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((DayWithMonthShift) obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Day, MonthsShift);
    }
}
