/*
 * Validated program name whose equality and hash both ignore case under the invariant culture, so
 * "Main" and "MAIN" are equal and hash alike.
 */
namespace TaskManager.Application.Domain.Program;

public sealed class ProgramName(string value) : IEquatable<ProgramName>
{
    /// <summary>
    /// Null, empty or whitespace-only input throws ArgumentException here, so every instance holds
    /// a non-blank name.
    /// </summary>
    internal string Value { get; } = string.IsNullOrWhiteSpace(value) ? throw new ArgumentException(null, nameof(value)) : value;

    public override string ToString() => Value;

    public bool Equals(ProgramName? other)
    {
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return string.Equals(Value, other.Value, StringComparison.InvariantCultureIgnoreCase);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
            return true;

        return obj is ProgramName name 
               && this.Equals(name);
    }

    /// <summary>
    /// Uses the same case-insensitive comparer as Equals, so names that compare equal always
    /// produce the same hash.
    /// </summary>
    public override int GetHashCode() => StringComparer.InvariantCultureIgnoreCase.GetHashCode(Value);

    /// <summary>
    /// Delegates to Equals, so this comparison also ignores case.
    /// </summary>
    public static bool operator ==(ProgramName @this, ProgramName other) => @this.Equals(other);

    public static bool operator !=(ProgramName @this, ProgramName other) => !(@this == other);
}
