/*
 * Reads a named data-bag entry as a typed id. A null bag, a missing key or a non-string value
 * gives null.
 */
using TaskManager.Common;

namespace TaskManager.Domain.IssueNotifications.NotificationData;

internal static class TypedDataBagExtensions
{
    internal static Id<T>? GetIdProperty<T>(this IReadOnlyDictionary<string, object> data, string name)
    {
        if (data?.TryGetValue(name, out var resolverUserId) is true && resolverUserId is string id)
        {
            return new Id<T>(id);
        }

        return null;
    }
}
