/*
 * Orders activity ids of the form "<stream id>:<counter>", as built by
 * IssueActivityStream.GenerateActivityId, by their numeric counter.
 */
using TaskManager.Common;

namespace TaskManager.Domain.IssueActivities;

internal static class IssueActivityIdsComparer
{
    /// <summary>
    /// Equal ids are never greater. Otherwise only the counters are compared and the prefix is
    /// ignored, so "s:12" beats "s:9" where a string comparison would not. An id with a null value,
    /// no colon or a non-numeric tail throws InvalidOperationException.
    /// </summary>
    public static bool IsGreaterThan(this Id<IIssueActivity> left, Id<IIssueActivity> right)
    {
        if (Equals(left, right))
        {
            return false;
        }

        if (!TryGetCounterPart(left, out var leftCounter))
        {
            throw new InvalidOperationException($"Cannot extract counter part from value: {left}");
        }

        if (!TryGetCounterPart(right, out var rightCounter))
        {
            throw new InvalidOperationException($"Cannot extract counter part from value: {right}");
        }

        return leftCounter > rightCounter;
    }

    private static bool TryGetCounterPart(Id<IIssueActivity> id, out int counter)
    {
        if (id.Value == null)
        {
            counter = -1;
            return false;
        }

        ReadOnlySpan<char> idSpan = id.Value.AsSpan();
        // The last colon is used, so a prefix that itself contains colons still yields the
        // trailing counter.
        int indexOfValueDelimiter = idSpan.LastIndexOf(':');

        if (indexOfValueDelimiter < 0)
        {
            counter = -1;
            return false;
        }

        return int.TryParse(idSpan.Slice(indexOfValueDelimiter + 1), out counter);
    }
}
