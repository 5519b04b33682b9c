/*
 * A strongly typed string identifier whose type parameter keeps ids of different entities apart.
 * Equality is ordinal on the value, and ordering puts Unknown before every other id. The
 * constructor rejects blank strings, but the implicit conversion from string maps null or empty to
 * Unknown.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Common;

public readonly struct Id<T> : IIdentityEntity, IEquatable<Id<T>>, IComparable<Id<T>>
{
    public static readonly Id<T> Unknown = new Id<T>("<unknown>");

    public Id(string value) : this()
    {
        Assert.NotEmpty<ArgumentRequired>(value, nameof(value));

        Value = value;
    }

    public string Value { get; }

    public bool Equals(Id<T> other)
    {
        // A default Id<T> has a null Value, so it equals nothing, not even another default.
        if (Value == null || other.Value == null)
            return false;

        return Value.Equals(other.Value, StringComparison.Ordinal);
    }

    public int CompareTo(Id<T> other)
    {
        // Unknown sorts first. All other ids compare ordinally, so "B" sorts before "a" because
        // 'B' is 66 and 'a' is 97.
        if (this == Unknown && other == Unknown)
            return 0;

        if (this == Unknown && other != Unknown)
            return -1;

        if (this != Unknown && other == Unknown)
            return 1;

        return string.Compare(Value, other.Value, StringComparison.Ordinal);
    }

    public override bool Equals(object? obj)
    {
        return obj is Id<T> other && Equals(other);
    }

    public override int GetHashCode()
    {
        return Value == null ? 0 : Value.GetHashCode();
    }

    public static bool operator ==(Id<T> x, Id<T> y)
    {
        return x.Equals(y);
    }

    public static bool operator !=(Id<T> a, Id<T> b)
    {
        return !(a == b);
    }

    public static implicit operator Id<T>(string value)
    {
        if (string.IsNullOrEmpty(value)) return Unknown;

        return new Id<T>(value);
    }

    public static implicit operator string(Id<T> id)
    {
        return id.Value;
    }

    public static Id<T> Parse(string value)
    {
        return new Id<T>(value);
    }

    public override string ToString()
    {
        return Value;
    }
}
