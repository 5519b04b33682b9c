/*
 * String-backed value type for reaction kinds, with one predefined instance, Like; other values
 * come from TryParse. Equality, hashing and ordering all use the underlying string, compared
 * ordinally and case-sensitively. So a parsed "Like" equals the static Like, but "like" does not.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Reactions;

public class ReactionType : IEquatable<ReactionType>, IComparable<ReactionType>
{
    public static readonly ReactionType Like = new ReactionType(nameof(Like));

    private ReactionType(string value)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(value, nameof(value));
        _value = value;
    }

    /// <summary>
    /// Rejects null, empty or whitespace-only input and leaves reactionType null. Any other string
    /// is accepted as given, without being checked against known kinds.
    /// </summary>
    public static bool TryParse(string value, out ReactionType reactionType)
    {
        reactionType = null!;
        if (string.IsNullOrWhiteSpace(value))
            return false;
        reactionType = new ReactionType(value);
        return true;
    }

    public bool Equals(ReactionType? other)
    {
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return _value == other._value;
    }

    public int CompareTo(ReactionType? other)
    {
        // Ordinal comparison. With a null other, string.Compare treats null as smaller, so the
        // result is positive.
        return string.Compare(_value, other?._value, StringComparison.Ordinal);
    }

    public override string ToString()
    {
        return _value;
    }

    private readonly string _value;

    public override int GetHashCode() => HashCode.Combine(_value);

    /// <summary>
    /// Two nulls are equal, and null never equals an instance.
    /// </summary>
    public static bool operator ==(ReactionType? x, ReactionType? y) => x is null ? y is null : x.Equals(y);
    public static bool operator !=(ReactionType? x, ReactionType? y) => !(x == y);

    public override bool Equals(object? obj)
    {
        if (obj == null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        // Requires the exact runtime type before comparing values.
        if (obj.GetType() != GetType())
            return false;

        return Equals((ReactionType)obj);
    }
}
