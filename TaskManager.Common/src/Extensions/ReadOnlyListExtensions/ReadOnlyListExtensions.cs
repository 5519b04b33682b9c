/*
 * Wraps a single item in a new one-element list, exposed as IReadOnlyList.
 */
namespace TaskManager.Common.Extensions.ReadOnlyListExtensions;

public static class ReadOnlyListExtensions
{
    public static IReadOnlyList<T> ToReadOnlyList<T>(this T item)
    {
        return new List<T> { item };
    }
}
