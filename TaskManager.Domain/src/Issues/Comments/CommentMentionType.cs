/*
 * A string-valued type naming what a comment mention points at, compared by value. Any string can
 * be wrapped, but IsValidMentionType accepts only the values listed in ValidMentionTypes, which
 * holds just Collaborator.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Comments;

/// <summary>
/// The kind of thing a comment mention points at; its Value is the text sent by clients.
/// </summary>
public class CommentMentionType : IEquatable<CommentMentionType>
{
    public static readonly CommentMentionType Collaborator = new CommentMentionType(nameof(Collaborator));

    /// <summary>
    /// This must stay below Collaborator. Static initializers run in textual order, so moving it up
    /// would read Collaborator while it is still null and fail type initialization.
    /// </summary>
    private static readonly IReadOnlyCollection<string> ValidMentionTypes = new[] { Collaborator.Value };

    public CommentMentionType(string value)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(value, nameof(value));
        Value = value;
    }

    public string Value { get; }

    public static bool IsValidMentionType(string? value)
    {
        // Matching is case-sensitive, so "collaborator" is rejected; null is turned away before
        // Contains is called.
        return value is not null && ValidMentionTypes.Contains(value);
    }

    public bool Equals(CommentMentionType? other)
    {
        if (other is null)
            return false;

        return Value == other.Value;
    }

    public override bool Equals(object? obj) => obj is CommentMentionType other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value;

    /// <summary>
    /// Two nulls are equal; a null left side never calls Equals.
    /// </summary>
    public static bool operator ==(CommentMentionType? x, CommentMentionType? y) => x is null ? y is null : x.Equals(y);
    public static bool operator !=(CommentMentionType? x, CommentMentionType? y) => !(x == y);
}
