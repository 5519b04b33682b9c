using System;
using System.Collections.Generic;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Views.Trackers;

/// <summary>
/// Tracker allowing storing and tracking all changes done during materialized view lifetime.
/// </summary>
/// <typeparam name="T">View item type</typeparam>
public interface ITrackViewItems<T> where T : class, IView
{
    IEnumerable<T> GetItems(Func<T,bool> filter);
    T GetSingleOrDefault(Func<T, bool> filter);
    T GetFirstOrDefault(Func<T, bool> filter);
    /// <summary>
    /// Looks up an item by ViewId; the other lookups take an arbitrary filter.
    /// </summary>
    T GetItemByViewId(ViewId viewId);

    void Add(T item);
    /// <summary>
    /// Takes an array, so a batch of items is upserted in one call.
    /// </summary>
    void Upsert(T[] items);
    void Update(T view);
    void Remove(T view);

    void MarkAsInitialized(T view);
    /// <summary>
    /// Accepts any IView, not only T.
    /// </summary>
    bool IsMarkedAsRemoved(IView view);

    /// <summary>
    /// Returns new, changed and removed items as separate collections.
    /// </summary>
    ITrackedViewItemsInfo<T> CollectChanges();
    /// <summary>
    /// Either creates a new item for the view id or restores an existing one.
    /// </summary>
    T CreateOrRestore(string viewId);
}
