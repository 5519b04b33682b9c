/*
 * A calendar date stored as a DateTime at midnight that keeps the DateTimeKind it came from.
 * Equality, hashing, ordering, subtraction and the comparisons with DateTime all work on that
 * internal value. The text form is yyyy-MM-dd in the invariant culture. Parse reads that pattern
 * back through the year, month and day constructor, which yields Unspecified kind.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using TaskManager.Common.Exceptions;

namespace TaskManager.Common.Types;

public readonly struct DateOnly : IEquatable<DateOnly>, IComparable<DateOnly>
{
    private const string DefaultDateTimeFormat = "yyyy-MM-dd";
    /// <summary>
    /// Always midnight. Its Kind is Unspecified when the date is built from parts and copied from
    /// the source when it comes from ExtractFromDatetime. DateTime equality compares ticks only, so
    /// a Utc date and an Unspecified date for the same day are equal.
    /// </summary>
    private readonly DateTime _internalDate;

    public DateOnly(int year, int month, int day)
        : this(new DateTime(year, month, day), DateTimeKind.Unspecified)
    {
    }

    /// <summary>
    /// Drops the time of day by rebuilding the value from the year, month and day alone.
    /// </summary>
    private DateOnly(DateTime internalDate, DateTimeKind kind)
    {
        _internalDate = new DateTime(
            internalDate.Year,
            internalDate.Month,
            internalDate.Day,
            0, 0, 0,
            kind
        );
    }

    public int Day => _internalDate.Day;
    public int Month => _internalDate.Month;

    public DateOnly AddDays(int days)
    {
        // The Kind is kept, and adding whole days to midnight stays at midnight.
        return new DateOnly(_internalDate.AddDays(days),_internalDate.Kind);
    }

    public DateOnly AddYears(int years)
    {
        // DateTime.AddYears clamps the day, so AddYears(1) on 29 February gives 28 February.
        return new DateOnly(_internalDate.AddYears(years),_internalDate.Kind);
    }

    public bool Equals(DateOnly other)
    {
        return _internalDate.Equals(other._internalDate);
    }

    public override bool Equals(object? obj)
    {
        return obj is DateOnly other && Equals(other);
    }

    public override int GetHashCode()
    {
        return _internalDate.GetHashCode();
    }

    public DateTime ToDateTime()
    {
        return _internalDate;
    }

    public int CompareTo(DateOnly other)
    {
        return _internalDate.CompareTo(other._internalDate);
    }

    public static DateOnly ExtractFromDatetime(DateTime dateTime)
    {
        // The time of day is dropped without any time zone conversion: 23:30 UTC becomes that same
        // day at midnight UTC.
        return new DateOnly(dateTime.Date, dateTime.Kind);
    }

    public static DateOnly? ExtractFromDatetime(DateTime? dateTime)
    {
        return dateTime.HasValue ? new DateOnly(dateTime.Value.Date, dateTime.Value.Kind) : (DateOnly?)null;
    }

    public static DateOnly FromSystemDateOnly(System.DateOnly date)
    {
        // The result always has Unspecified kind.
        return new DateOnly(date.Year, date.Month, date.Day);
    }

    public static bool operator ==(DateOnly left, DateOnly right)
    {
        return left._internalDate == right._internalDate;
    }

    public static bool operator !=(DateOnly left, DateOnly right)
    {
        return left._internalDate != right._internalDate;
    }

    public static TimeSpan operator -(DateOnly left, DateOnly right)
    {
        // Both sides are midnight, so the result is whole days: dates three days apart give
        // 3.00:00:00.
        return left._internalDate - right._internalDate;
    }
    
    /// <summary>
    /// Compares with a DateTime by ticks, ignoring Kind, with the date taken as its midnight. So a
    /// date is not greater than 08:00 on the same day, but it is less.
    /// </summary>
    public static bool operator >(DateOnly dateOnly, DateTime dateTime)
    {
        return dateOnly._internalDate > dateTime;
    }

    public static bool operator <(DateOnly dateOnly, DateTime dateTime)
    {
        return dateOnly._internalDate < dateTime;
    }

    public static bool operator >=(DateOnly dateOnly, DateTime dateTime)
    {
        return dateOnly._internalDate >= dateTime;
    }

    public static bool operator <=(DateOnly dateOnly, DateTime dateTime)
    {
        return dateOnly._internalDate <= dateTime;
    }

    public static bool operator >=(DateTime dateTime, DateOnly dateOnly)
    {
        return dateTime >= dateOnly._internalDate;
    }
    
    public static bool operator >(DateTime dateTime, DateOnly dateOnly)
    {
        return dateTime > dateOnly._internalDate;
    }
    
    public static bool operator <=(DateTime dateTime, DateOnly dateOnly)
    {
        return dateTime <= dateOnly._internalDate;
    }

    public static bool operator <(DateTime dateTime, DateOnly dateOnly)
    {
        return dateTime < dateOnly._internalDate;
    }

    public static bool operator >(DateOnly left, DateOnly right)
    {
        // right stays a DateOnly, so this resolves to the DateTime-versus-DateOnly operator above,
        // which compares the two internal dates.
        return left._internalDate > right;
    }

    public static bool operator <(DateOnly left, DateOnly right)
    {
        return left._internalDate < right;
    }

    public static bool operator >=(DateOnly left, DateOnly right)
    {
        return left._internalDate >= right;
    }

    public static bool operator <=(DateOnly left, DateOnly right)
    {
        return left._internalDate <= right;
    }
    
    public static TimeSpan operator -(DateOnly left, DateTime right)
    {
        // A date minus 06:00 on the same day gives -06:00:00, because the date counts as midnight.
        return left._internalDate - right;
    }

    public static TimeSpan operator -(DateTime left, DateOnly right)
    {
        return left - right._internalDate;
    }

    public override string ToString()
    {
        // Invariant culture, so the year is the Gregorian one that Parse reads back.
        return _internalDate.ToString(DefaultDateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
    }
    public static DateOnly Parse(string value)
    {
        // The pattern is not anchored, so the first four-two-two digit group anywhere in the text
        // is used and a full timestamp parses to its date part. A null value makes Regex.Match
        // throw ArgumentNullException.
        var match = Regex.Match(value, @"(\d\d\d\d)-(\d\d)-(\d\d)");
        if (!match.Success)
            throw new InvalidObjectState("Invalid value " + value + " format");
            
        var year = int.Parse(match.Groups[1].Value);
        var month = int.Parse(match.Groups[2].Value);
        var day = int.Parse(match.Groups[3].Value);
        // Well-formed digits can still be out of range: month 13 throws
        // ArgumentOutOfRangeException from DateTime, not InvalidObjectState.
        return new DateOnly(year, month, day);
    }
}
