namespace TaskManager.Common.Collections;

public static class CollectionExtensions
{
    /// <summary>
    /// Adds every item to the collection.
    /// </summary>
    public static void AddMany<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
