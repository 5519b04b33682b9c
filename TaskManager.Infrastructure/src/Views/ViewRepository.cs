/*
 * Serves reads for one view type by combining a per-repository tracker with queries on the
 * materialized views context, and buffers writes in the tracker until DetectChanges hands them to
 * the context. Reads ask the tracker first, then, unless UseOnlyCache is set, query the DbSet and
 * merge by ViewId so that pending edits and removals override stored rows. Merged results are
 * written back into the tracker cache with Upsert. DetectChanges collects and clears the tracker,
 * adds initialized new views to the context, and marks changed and removed views as updated or
 * removed; it does not save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.Views.Trackers;

namespace TaskManager.Infrastructure.Views;

public class ViewRepository<T> : IViewRepository<T>, IViewRepository where T : class, IView, new()
{
    private readonly IMaterializedViewsContext _materializedViewsContext;
    private readonly IViewRepositoryOptions _options;
    private readonly ITrackViewItems<T> _viewItemsTracker;
    private readonly ILogger _logger;

    /// <summary>
    /// Used by subclasses; builds a fresh ViewItemsTracker for each repository instance.
    /// </summary>
    protected ViewRepository(
        IMaterializedViewsContext materializedViewsContext,
        IViewRepositoryOptions options,
        ILoggerFactory loggerFactory) : this(materializedViewsContext, options, new ViewItemsTracker<T>(), loggerFactory)
    {
    }

    public ViewRepository(
        IMaterializedViewsContext materializedViewsContext,
        IViewRepositoryOptions options,
        ITrackViewItems<T> viewItemsTracker,
        ILoggerFactory loggerFactory)
    {
        _materializedViewsContext = materializedViewsContext;
        _options = options;
        _viewItemsTracker = viewItemsTracker;
        _logger = loggerFactory.CreateLogger("MaterializedViews.Repository");
    }

    public IEnumerable<T> GetMatching(IViewSpecification<T> specification)
    {
        var trackerItems = _viewItemsTracker.GetItems(specification.Filter);

        if (_options.UseOnlyCache)
        {
            return trackerItems;
        }

        var contextItems = _materializedViewsContext.Set<T>()
            .Where(specification.Expression)
            .ToList();

        // When the store returns nothing, the matching tracker items are returned without Upsert.
        if (NoMatchesFoundInDataSet())
        {
            return trackerItems;
        }

        // Example: the store returns rows a and b, the tracker holds an edited a that no longer
        // matches plus a new matching c, and b is marked removed. The merge yields only c.
        var items = MergeItems(contextItems, trackerItems, (view, spec) => spec.Filter(view), specification);
        _viewItemsTracker.Upsert(items);

        return items;

        bool NoMatchesFoundInDataSet()
        {
            return !contextItems.Any();
        }
    }

    public T GetSingleOrDefault(IViewSpecification<T> specification)
    {
        return GetItem(
            (viewItemsTracker, spec) => viewItemsTracker.GetSingleOrDefault(spec.Filter),
            CheckIsDbLookupForbidden,
            (db, spec) => db.SingleOrDefault(spec.Expression),
            (view, spec) => spec.Filter(view),
            Enumerable.SingleOrDefault,
            specification,
            _viewItemsTracker,
            _materializedViewsContext.Set<T>());
    }

    public T GetFirstOrDefault(IViewSpecification<T> specification)
    {
        return GetItem(
            (viewItemsTracker, spec) => viewItemsTracker.GetFirstOrDefault(spec.Filter),
            CheckIsDbLookupForbidden,
            (db, spec) => db.FirstOrDefault(spec.Expression),
            (view, spec) => spec.Filter(view),
            Enumerable.FirstOrDefault,
            specification,
            _viewItemsTracker,
            _materializedViewsContext.Set<T>());
    }

    /// <summary>
    /// Passed as isDbLookupRequired to GetItem. It ignores the found view, so the store is queried
    /// on every lookup unless UseOnlyCache is set.
    /// </summary>
    private bool CheckIsDbLookupForbidden(T view)
    {
        if (_options.UseOnlyCache)
        {
            return false;
        }

        // We need to lookup the DB even if an item was found.
        // The found item might be newly created - so while merging the values we could get the older one from the DB

        return true;
    }

    /// <summary>
    /// The store is queried only when the tracker cache has no view with this id. A view marked
    /// removed is gone from the cache, so its store row is found, but the merge drops it and the
    /// result is null.
    /// </summary>
    public T GetByViewId(IViewByIdSpecification<T> viewIdSpecification)
    {
        return GetItem(
            (viewItemsTracker, spec) => viewItemsTracker.GetItemByViewId(spec.ViewId),
            view => !_options.UseOnlyCache && view == null,
            (db, spec) => db.FirstOrDefault(spec.Expression),
            (view, spec) => view.ViewId == spec.ViewId.Value,
            Enumerable.SingleOrDefault,
            viewIdSpecification,
            _viewItemsTracker,
            _materializedViewsContext.Set<T>());
    }

    private T GetItem<TSpec>(
        Func<ITrackViewItems<T>, TSpec, T> trackerLookup,
        Func<T, bool> isDbLookupRequired,
        Func<DbSet<T>, TSpec, T> dbLookup,
        Func<T, TSpec, bool> mergedItemFilter,
        Func<IEnumerable<T>, T> pickItem,
        TSpec specification,
        ITrackViewItems<T> viewItemsTracker,
        DbSet<T> dbSet)
    {
        var trackerItem = trackerLookup(viewItemsTracker, specification);
        if (!isDbLookupRequired(trackerItem))
        {
            return trackerItem;
        }

        var dbItem = dbLookup(dbSet, specification);

        // A store miss returns the tracker's item unchanged, which may be null.
        if (dbItem == null)
        {
            return trackerItem;
        }

        var trackerItems = !Equals(trackerItem, null) ? [trackerItem] : Enumerable.Empty<T>();
        var items = MergeItems([dbItem], trackerItems, mergedItemFilter, specification);
        _viewItemsTracker.Upsert(items);

        // The merge keys by ViewId, so with one database row and at most one tracked view this
        // gives 0 to 2 items. With two items (different ids) GetFirstOrDefault returns the first
        // one and GetSingleOrDefault throws. Zero items happens when the tracked copy no longer
        // matches the filter or the row is marked removed.
        return pickItem(items)!;
    }

    public virtual void Add(T view)
    {
        _viewItemsTracker.Add(view);
    }

    public void MarkAsInitialized(T view)
    {
        _viewItemsTracker.MarkAsInitialized(view);
    }

    public virtual void Update(T view)
    {
        _viewItemsTracker.Update(view);
    }

    public virtual void Remove(T view)
    {
        _viewItemsTracker.Remove(view);
    }

    public T CreateOrRestore(string viewId)
    {
        return _viewItemsTracker.CreateOrRestore(viewId);
    }

    public void DetectChanges()
    {
        var viewsInfo = _viewItemsTracker.CollectChanges();

        foreach (var newItem in viewsInfo.NewItems)
        {
            if (!newItem.IsInitialized)
            {
                // Uninitialized new views are logged and skipped. Because CollectChanges already
                // cleared the pending lists, a later call does not offer them again.
                ViewRepositoryLog.NotInitializedView(_logger, newItem.Item);
                continue;
            }

            _materializedViewsContext.Add(newItem.Item);
        }

        foreach (var item in viewsInfo.ChangedItems)
        {
            // A view read earlier may not be tracked by the context, so it is attached first to
            // give Update a tracked entry to act on.
            if (_materializedViewsContext.Entry(item).State == EntityState.Detached)
            {
                _materializedViewsContext.Attach(item);
            }

            _materializedViewsContext.Update(item);
        }

        foreach (var item in viewsInfo.RemovedItems)
        {
            if (_materializedViewsContext.Entry(item).State == EntityState.Detached)
            {
                _materializedViewsContext.Attach(item);
            }

            _materializedViewsContext.Remove(item);
        }
    }

    /// <summary>
    /// Merges store rows with tracked views keyed by ViewId. For each row, a cached tracker copy
    /// replaces it only if the copy passes the filter, and a row whose id is marked removed is
    /// dropped. Tracked views whose ids are not yet present are then appended. The per-row lookup
    /// uses the repository's tracker cache, not the trackedItems argument.
    /// </summary>
    private T[] MergeItems<TSpec>(List<T> contextItems, IEnumerable<T> trackedItems, Func<T, TSpec, bool> mergedItemFilter, TSpec specification)
    {
        var items = new Dictionary<string, T>();
        foreach (var item in contextItems)
        {
            var trackedItem = _viewItemsTracker.GetItemByViewId((ViewId)item.ViewId);
            if (trackedItem == null)
            {
                if (!_viewItemsTracker.IsMarkedAsRemoved(item))
                {
                    items.Add(item.ViewId, item);
                }
            }
            else
            {
                if (mergedItemFilter(trackedItem, specification))
                {
                    items.Add(trackedItem.ViewId, trackedItem);
                }
            }
        }

        foreach (var item in trackedItems)
        {
            items.TryAdd(item.ViewId, item);
        }

        return items.Values.ToArray();
    }
}

/// <summary>
/// Defines the not-initialized message once with LoggerMessage.Define, at Debug level with event id
/// 0, so each log call reuses a cached delegate.
/// </summary>
internal static class ViewRepositoryLog
{
    private static readonly Action<ILogger, string, string, Exception?> NotInitializedViewMessage = LoggerMessage.Define<string, string>(
        LogLevel.Debug,
        new EventId(0, "NotInitializedView"),
        "View {viewId} of type {viewType} has not been initialized, it will be skipped");

    internal static void NotInitializedView(ILogger logger, IView view)
    {
        NotInitializedViewMessage(logger, view.ViewId, view.GetType().Name, null);
    }
}
