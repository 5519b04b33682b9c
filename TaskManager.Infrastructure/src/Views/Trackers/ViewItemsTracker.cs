/*
 * Keeps an in-memory unit of work for one view type: a cache of views by ViewId, pending lists of
 * new, changed and removed views, and the set of ids marked initialized. Add, Update, Remove and
 * CreateOrRestore move a ViewId between these lists. A view added and then removed leaves no
 * trace, and a removed view added back becomes new or changed again. CollectChanges snapshots the
 * pending lists into a TrackedViewItems and clears the cache and the lists. The created-instances
 * list and the initialized ids survive across collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Views.Trackers;

public class ViewItemsTracker<T> : ITrackViewItems<T> where T : class, IView, new()
{
    private readonly List<T> _items;
    private readonly Dictionary<string, T> _itemsById;
    
    private readonly List<T> _newItems;
    /// <summary>
    /// Instances handed out by the new T() branch of CreateOrRestore. Add checks membership here
    /// with List.Contains, so by T's equality.
    /// </summary>
    private readonly List<T> _createdItems;
    private readonly List<T> _changedItems;
    private readonly List<T> _removedItems;
    /// <summary>
    /// Holds ViewIds, not views. It is read only by CollectChanges to flag new items, and is
    /// trimmed when a pending new view is removed.
    /// </summary>
    private readonly HashSet<string> _initializedItems;

    public ViewItemsTracker()
    {
        _newItems = [];
        _createdItems = [];
        _initializedItems = [];
        _changedItems = [];
        _removedItems = [];
        _items = [];
        _itemsById = new Dictionary<string, T>();
    }
    
    public IEnumerable<T> GetItems(Func<T, bool> filter)
    {
        return _items.Where(filter).ToList();
    }
    
    public T GetSingleOrDefault(Func<T, bool> filter)
    {
        return _items.SingleOrDefault(filter);
    }

    public T GetFirstOrDefault(Func<T, bool> filter)
    {
        return _items.FirstOrDefault(filter);
    }

    public T GetItemByViewId(ViewId viewId)
    {
        if (_itemsById.TryGetValue(viewId.Value, out var item))
        {
            return item;
        }

        return null!;
    }

    public void Add(T view)
    {
        // When the ViewId is already cached, the earlier instance stays in the cache and the
        // argument only affects the pending lists.
        if (!_itemsById.ContainsKey(view.ViewId))
        {
            _items.Add(view);
            _itemsById.Add(view.ViewId, view);
        }

        var viewToRestore = _removedItems.FirstOrDefault(x => x.ViewId == view.ViewId);
        if (viewToRestore != null)
        {
            _removedItems.Remove(viewToRestore);

            // Example: a stored view is removed, and CreateOrRestore returns that same removed
            // instance. Add then files it as changed, since it is not in the created list. A view
            // made by the new T() branch goes back to new instead.
            if (_createdItems.Contains(view))
            {
                _newItems.Add(view);
            }
            else
            {
                _changedItems.Add(view);
            }
        }
        else
        {
            if (_newItems.Any(x => x.ViewId == view.ViewId))
            {
                return;
            }

            _newItems.Add(view);
        }
    }

    public void Upsert(T[] items)
    {
        foreach (var item in items)
        {
            // Upsert refreshes only the cache with values read from the store; it records nothing
            // as new or changed.
            var existingItem = _items.Find(x => x.ViewId == item.ViewId);
            if (existingItem != null)
            {
                _items.Remove(existingItem);
            }

            _items.Add(item);
            _itemsById[item.ViewId] = item;
        }
    }

    public void MarkAsInitialized(T view)
    {
        _initializedItems.Add(view.ViewId);
    }

    public bool IsMarkedAsRemoved(IView view)
    {
        return _removedItems.Any(x => x.ViewId == view.ViewId);
    }

    public void Update(T view)
    {
        if (!_itemsById.TryGetValue(view.ViewId, out var existingItem))
        {
            _items.Add(view);
            _itemsById.Add(view.ViewId, view);
        }
        else
        {
            _items.Remove(existingItem);
            _items.Add(view);
            _itemsById[view.ViewId] = view;
        }

        // If the ViewId is already pending as changed, the earlier entry is kept and this instance
        // is not added to the list, although the cache now holds this instance.
        if (_changedItems.Any(x => x.ViewId == view.ViewId))
        {
            return;
        }

        _changedItems.Add(view);
    }

    public void Remove(T view)
    {
        if (_itemsById.TryGetValue(view.ViewId, out var existingItem))
        {
            _items.Remove(existingItem);
            _itemsById.Remove(existingItem.ViewId);
        }

        var removeInfoNotNeeded = false;

        var newItem = _newItems.FirstOrDefault(x => x.ViewId == view.ViewId);
        // A view still pending as new gets no removal entry. It is dropped from new and from the
        // initialized ids, and the method returns after clearing any changed entry.
        if (newItem != null)
        {
            removeInfoNotNeeded = true;
            _newItems.Remove(newItem);

            if (_initializedItems.Contains(view.ViewId))
            {
                _initializedItems.Remove(view.ViewId);
            }
        }

        var changedItem = _changedItems.FirstOrDefault(x => x.ViewId == view.ViewId);
        if (changedItem != null)
        {
            _changedItems.Remove(changedItem);
        }

        if (removeInfoNotNeeded)
        {
            return;
        }

        if (_removedItems.Any(x => x.ViewId == view.ViewId))
        {
            return;
        }

        _removedItems.Add(view);
    }

    public ITrackedViewItemsInfo<T> CollectChanges()
    {
        bool CheckIsInitialized(T newItem)
        {
            return _initializedItems.Contains(newItem.ViewId);
        }

        var result = new TrackedViewItems();
        foreach (var newItem in _newItems)
        {
            result.AddNewItem(newItem, CheckIsInitialized(newItem));
        }

        // Except drops changed views that are also pending new, by T's equality, so a view added
        // and then updated is reported once, as new.
        result.SetChangedItems(_changedItems.Except(_newItems));
        // The result copies the elements into its own lists here, so clearing the tracker's lists
        // afterwards does not empty the returned snapshot.
        result.SetRemovedItems(_removedItems);

        // The cache is cleared too, so later reads go back to the store. _createdItems and
        // _initializedItems are not cleared.
        _items.Clear();
        _itemsById.Clear();
        _newItems.Clear();
        _changedItems.Clear();
        _removedItems.Clear();
        return result;
    }

    public T CreateOrRestore(string viewId)
    {
        // A removed view is returned as is and stays in the removed list until Add is called with
        // it.
        var viewToRestore = _removedItems.FirstOrDefault(x => x.ViewId == viewId);
        if (viewToRestore == null)
        {
            // The new instance's ViewId is left as T's default, and Add and the other methods key
            // by it.
            var newEntity = new T();
            _createdItems.Add(newEntity);
            return newEntity;
        }

        return viewToRestore;
    }

    private class TrackedViewItems : ITrackedViewItemsInfo<T>
    {
        private readonly List<NewItem<T>> _newItems = [];
        private readonly List<T> _changedItems = [];
        private readonly List<T> _removedItems = [];

        public IEnumerable<NewItem<T>> NewItems => _newItems;

        public IEnumerable<T> ChangedItems => _changedItems;

        public IEnumerable<T> RemovedItems => _removedItems;

        public void AddNewItem(T newItem, bool isInitialized)
        {
            _newItems.Add(new NewItem<T>(newItem, isInitialized));
        }

        public void SetChangedItems(IEnumerable<T> changedItem)
        {
            foreach (var item in changedItem)
            {
                _changedItems.Add(item);
            }
        }

        public void SetRemovedItems(IEnumerable<T> removedItems)
        {
            foreach (var item in removedItems)
            {
                _removedItems.Add(item);
            }
        }
    }
}
