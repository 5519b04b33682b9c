/*
 * Pairs a new tracked view with whether it was marked initialized, which decides whether the
 * repository persists it.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Views.Trackers;

public class NewItem<T> where T : class, IView
{
    public T Item { get; }

    public bool IsInitialized { get; }

    public NewItem(T item, bool isInitialized)
    {
        Item = item;
        IsInitialized = isInitialized;
    }
}
