/*
 * Writes projection results into materialized views of type T: each public method finds or builds
 * views through the view repository, runs the caller's action on them, persists them and reports
 * them to the change tracker. Methods that take an event build the change source from it through
 * the factory; overloads given a source use it as is, and those without an event pass null, which
 * their adapters drop. Update only touches views that already exist, while SetSingle and
 * Initialize create one through CreateOrRestore when the lookup finds none. Update, SetSingle,
 * Initialize, Add and Insert bump Version; InsertMany does not, and removals report deletions
 * rather than changes.
 */
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Views;

/// <summary>
/// The new() constraint lets Add and Insert build views directly with new T(); every other creation
/// path asks the repository for the view instead.
/// </summary>
public class MaterializedViewProjectionWriter<T> : IProjectionWriter<T>
    where T : class, IView, new()
{
    /// <summary>
    /// Every lookup and every Add, Update, Remove and MarkAsInitialized call in this class goes
    /// through this repository.
    /// </summary>
    private readonly IViewRepository<T> _repository;
    /// <summary>
    /// Gets a MarkChanged or MarkDeleted call for each view written or removed, always after the
    /// matching repository call.
    /// </summary>
    private readonly ITrackMaterializedViewChanges _materializedViewChangesTracker;
    /// <summary>
    /// Turns an event into the change source passed to the tracker; used only by overloads that
    /// receive an event rather than a source.
    /// </summary>
    private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;

    public MaterializedViewProjectionWriter(IViewRepository<T> repository,
        ITrackMaterializedViewChanges materializedViewChangesTracker,
        ICreateMaterializedViewChangeSource changeSourceFactory)
    {
        _repository = repository;
        _materializedViewChangesTracker = materializedViewChangesTracker;
        _changeSourceFactory = changeSourceFactory;
    }

    #region Update
    /// <summary>
    /// Applies the action to every view matching the specification, with the change source built
    /// from the event; when nothing matches, no view is written and nothing is tracked.
    /// </summary>
    public void Update<TEvent>(IViewSpecification<T> specification, Action<T, TEvent> updateAction, TEvent @event) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(@event);
        Update(
            (repo, spec) => repo.GetMatching(specification).ToList(),
            updateAction,
            specification,
            source,
            @event
        );
    }

    /// <summary>
    /// Same as the event overload but with a caller-supplied source; the event slot is filled with
    /// null, and the adapter lambda discards it so updateAction only sees the view.
    /// </summary>
    public void Update(IViewSpecification<T> specification, Action<T> updateAction, IMaterializedViewChangeSource source)
    {
        Update<IViewSpecification<T>, IEvent>(
            (repo, spec) => repo.GetMatching(specification).ToList(),
            (view, _) => updateAction(view),
            specification,
            source,
            (IEvent)null
        );
    }

    /// <summary>
    /// Targets at most one view: the lookup wraps GetByViewId's result in a one-element collection,
    /// or an empty one when it returns null, so a missing view is skipped rather than created.
    /// </summary>
    public void Update<TEvent>(IViewByIdSpecification<T> spec, Action<T, TEvent> applyEvent, TEvent storedEvent) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(storedEvent);
        Update(
            (repo, idSpec) =>
            {
                T view = repo.GetByViewId(idSpec);
                return view != null ? [view] : Array.Empty<T>();
            },
            applyEvent,
            spec,
            source,
            storedEvent
        );
    }

    public void Update(IViewByIdSpecification<T> viewIdSpecification, Action<T> updateAction, IMaterializedViewChangeSource source)
    {
        Update<IViewByIdSpecification<T>, IEvent>(
            (repo, idSpec) =>
            {
                T view = repo.GetByViewId(idSpec);
                return view is null ? Array.Empty<T>() : [view];
            },
            (view, _) => updateAction(view),
            viewIdSpecification,
            source,
            (IEvent)null
        );
    }

    /// <summary>
    /// Like the id-based event overload above, but it uses the given change source instead of
    /// building one from the event.
    /// </summary>
    public void Update<TEvent>(IViewByIdSpecification<T> spec, Action<T, TEvent> applyEvent, IMaterializedViewChangeSource changeSource, TEvent storedEvent) where TEvent : IEvent
    {
        Update(
            (repo, idSpec) =>
            {
                T view = repo.GetByViewId(idSpec);
                return view != null ? [view] : Array.Empty<T>();
            },
            applyEvent,
            spec,
            changeSource,
            storedEvent
        );
    }

    /// <summary>
    /// Shared core of all Update overloads; the lookup runs once and yields a finished collection.
    /// For each view the order is action, Version increment, repository Update, then MarkChanged,
    /// so the stored and tracked view already carries the new version: a view found at Version 4 is
    /// written and reported at Version 5.
    /// </summary>
    private void Update<TSpec, TEvent>(Func<IViewRepository<T>, TSpec, IReadOnlyCollection<T>> itemsLookup, Action<T, TEvent> updateAction, TSpec spec, IMaterializedViewChangeSource source, TEvent @event) where TEvent : IEvent
    {
        IReadOnlyCollection<T> items = itemsLookup(_repository, spec);
        if(items.Any())
            foreach (T view in items)
            {
                updateAction(view, @event);

                view.Version++;

                _repository.Update(view);
                _materializedViewChangesTracker.MarkChanged(view, source);
            }
    }
    #endregion

    #region SetSingle
    /// <summary>
    /// Reuses the first view matching the specification, or creates one through CreateOrRestore
    /// with viewId when none matches; the action then runs and the view is added or updated and
    /// tracked.
    /// </summary>
    public void SetSingle<TEvent>(IViewSpecification<T> specification, Action<T, TEvent> updateAction, TEvent @event, string viewId) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(@event);
        AddOrUpdate(specification, updateAction, source, @event, viewId);
    }

    /// <summary>
    /// Id-based variant: the specification's ViewId serves both for the lookup and as the id of any
    /// newly created view.
    /// </summary>
    public void SetSingle<TEvent>(IViewByIdSpecification<T> spec, Action<T, TEvent> applyEvent, TEvent storedEvent) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(storedEvent);
        AddOrUpdate(spec, applyEvent, source, storedEvent);
    }

    public void SetSingle(IViewByIdSpecification<T> viewIdSpecification, Action<T> updateAction, IMaterializedViewChangeSource source)
    {
        AddOrUpdate(viewIdSpecification, (view, _) => updateAction(view), source, (IEvent)null);
    }
    #endregion

    #region Initialize
    /// <summary>
    /// Same create-or-update path as SetSingle, followed by MarkAsInitialized on the resulting
    /// view, which happens after the repository write and the change tracking.
    /// </summary>
    public void Initialize<TEvent>(IViewSpecification<T> spec, Action<T, TEvent> applyEvent, TEvent storedEvent, string defaultEntityId) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(storedEvent);
        T initializedView = AddOrUpdate(spec, applyEvent, source, storedEvent, defaultEntityId);

        _repository.MarkAsInitialized(initializedView);
    }

    /// <summary>
    /// The factory receives the event and a creator that calls CreateOrRestore for a given view id;
    /// each view it yields is added, marked initialized and tracked in turn. If the factory is an
    /// iterator, foreach pulls views lazily, so creation interleaves with these writes. Version is
    /// left as the factory set it.
    /// </summary>
    public void InsertMany<TEvent>(Func<TEvent, Func<string, T>, IEnumerable<T>> viewsFactory, TEvent @event) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(@event);

        foreach (T createdView in viewsFactory(@event, viewId => _repository.CreateOrRestore(viewId)))
        {
            _repository.Add(createdView);
            _repository.MarkAsInitialized(createdView);
            _materializedViewChangesTracker.MarkChanged(createdView, source);
        }
    }

    /// <summary>
    /// Same as the previous overload, but with a caller-supplied change source instead of one built
    /// from the event.
    /// </summary>
    public void InsertMany<TEvent>(Func<TEvent, Func<string, T>, IEnumerable<T>> viewsFactory, TEvent @event, IMaterializedViewChangeSource changeSource) where TEvent : IEvent
    {
        foreach (T createdView in viewsFactory(@event, viewId => _repository.CreateOrRestore(viewId)))
        {
            _repository.Add(createdView);
            _repository.MarkAsInitialized(createdView);
            _materializedViewChangesTracker.MarkChanged(createdView, changeSource);
        }
    }

    public void Initialize(IViewSpecification<T> specification, Action<T> updateAction, IMaterializedViewChangeSource source, string viewId)
    {
        T initializedView = AddOrUpdate(specification, (view, _) => updateAction(view), source, (IEvent)null, viewId);

        _repository.MarkAsInitialized(initializedView);
    }

    public void Initialize<TEvent>(IViewByIdSpecification<T> spec, Action<T, TEvent> applyEvent, TEvent storedEvent, IMaterializedViewChangeSource changeSource) where TEvent : IEvent
    {
        T initializedView = AddOrUpdate(spec, applyEvent, changeSource, storedEvent);

        _repository.MarkAsInitialized(initializedView);
    }

    /// <summary>
    /// Extra parameters travel with the event to the action through the AddOrUpdate helper of
    /// matching arity; lookup and new-view id both come from the specification's ViewId.
    /// </summary>
    public void Initialize<TEvent, TParam1>(IViewByIdSpecification<T> specification, Action<T, TEvent, TParam1> updateAction, TEvent @event, TParam1 param1, IMaterializedViewChangeSource source) where TEvent : IEvent
    {
        T initializedView = AddOrUpdate(specification, updateAction, source, @event, param1);

        _repository.MarkAsInitialized(initializedView);
    }

    public void Initialize<TEvent>(IViewByIdSpecification<T> spec, Action<T, TEvent> applyEvent, TEvent storedEvent) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(storedEvent);

        T initializedView = AddOrUpdate(spec, applyEvent, source, storedEvent);

        _repository.MarkAsInitialized(initializedView);
    }


    public void Initialize<TEvent, TParam1>(IViewByIdSpecification<T> viewIdSpecification, Action<T, TEvent, TParam1> updateAction, TEvent @event, TParam1 param1) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(@event);

        T initializedView = AddOrUpdate(viewIdSpecification, updateAction, source, @event, param1);

        _repository.MarkAsInitialized(initializedView);
    }

    public void Initialize<TEvent, TParam1, TParam2>(IViewByIdSpecification<T> viewIdSpecification, Action<T, TEvent, TParam1, TParam2> updateAction, TEvent @event, TParam1 param1, TParam2 param2) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(@event);

        T initializedView = AddOrUpdate(viewIdSpecification, updateAction, source, @event, param1, param2);

        _repository.MarkAsInitialized(initializedView);
    }

    public void Initialize<TEvent, TParam1, TParam2, TParam3>(IViewByIdSpecification<T> viewIdSpecification, Action<T, TEvent, TParam1, TParam2, TParam3> updateAction, TEvent @event, TParam1 param1, TParam2 param2, TParam3 param3) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(@event);

        T initializedView = AddOrUpdate(viewIdSpecification, updateAction, source, @event, param1, param2, param3);

        _repository.MarkAsInitialized(initializedView);
    }

    public void Initialize(IViewByIdSpecification<T> viewIdSpecification, Action<T> updateAction, IMaterializedViewChangeSource source)
    {
        T initializedView = AddOrUpdate(viewIdSpecification, (view, _) => updateAction(view), source, (IEvent)null);

        _repository.MarkAsInitialized(initializedView);
    }

    /// <summary>
    /// Only marks the view as initialized in the repository; it does not bump Version, write the
    /// view or notify the tracker.
    /// </summary>
    public void MarkInitialized(T view)
    {
        _repository.MarkAsInitialized(view);
    }
    #endregion

    #region Private Helpers
    /// <summary>
    /// Lookup takes the first match via GetFirstOrDefault; viewId is used only when nothing matches
    /// and a view must be created.
    /// </summary>
    private T AddOrUpdate<TEvent>(IViewSpecification<T> viewSpecification, Action<T, TEvent> updateAction, IMaterializedViewChangeSource source, TEvent @event, string viewId) where TEvent : IEvent
    {
        return AddOrUpdate(
            (repository, spec) => repository.GetFirstOrDefault(spec),
            updateAction,
            viewSpecification,
            source,
            @event,
            viewId
        );
    }

    /// <summary>
    /// Id-based helpers pass the specification's own ViewId as the creation id, so a missing view
    /// is created under the same id that was looked up; the three helpers below follow the same
    /// rule with more action parameters.
    /// </summary>
    private T AddOrUpdate<TEvent>(IViewByIdSpecification<T> viewIdSpecification, Action<T, TEvent> updateAction, IMaterializedViewChangeSource source, TEvent @event) where TEvent : IEvent
    {
        return AddOrUpdate(
            (repository, idSpec) => repository.GetByViewId(idSpec),
            updateAction,
            viewIdSpecification,
            source,
            @event,
            viewIdSpecification.ViewId
        );
    }

    private T AddOrUpdate<TEvent, TParam1>(IViewByIdSpecification<T> viewIdSpecification, Action<T, TEvent, TParam1> updateAction, IMaterializedViewChangeSource source, TEvent @event, TParam1 param1) where TEvent : IEvent
    {
        return AddOrUpdate(
            (repository, idSpec) => repository.GetByViewId(idSpec),
            updateAction,
            viewIdSpecification,
            source,
            @event,
            param1,
            viewIdSpecification.ViewId
        );
    }

    private T AddOrUpdate<TEvent, TParam1, TParam2>(IViewByIdSpecification<T> viewIdSpecification, Action<T, TEvent, TParam1, TParam2> updateAction, IMaterializedViewChangeSource source, TEvent @event, TParam1 param1, TParam2 param2) where TEvent : IEvent
    {
        return AddOrUpdate(
            (repository, idSpec) => repository.GetByViewId(idSpec),
            updateAction,
            viewIdSpecification,
            source,
            @event,
            param1,
            param2,
            viewIdSpecification.ViewId
        );
    }

    private T AddOrUpdate<TEvent, TParam1, TParam2, TParam3>(IViewByIdSpecification<T> viewIdSpecification, Action<T, TEvent, TParam1, TParam2, TParam3> updateAction, IMaterializedViewChangeSource source, TEvent @event, TParam1 param1, TParam2 param2, TParam3 param3) where TEvent : IEvent
    {
        return AddOrUpdate(
            (repository, idSpec) => repository.GetByViewId(idSpec),
            updateAction,
            viewIdSpecification,
            source,
            @event,
            param1,
            param2,
            param3,
            viewIdSpecification.ViewId
        );
    }

    /// <summary>
    /// Core of SetSingle and Initialize: find or create, run the action, bump Version, then Add or
    /// Update and track. A lookup hit at Version 2 leaves at Version 3 through repository Update; a
    /// miss takes the view from CreateOrRestore, increments it and goes through repository Add.
    /// </summary>
    private T AddOrUpdate<TSpec, TEvent>(Func<IViewRepository<T>, TSpec, T> itemLookup, Action<T, TEvent> updateAction, TSpec specification, IMaterializedViewChangeSource source, TEvent @event, string viewId) where TEvent : IEvent
    {
        (T item, bool isNewItem) = GetOrCreateView(itemLookup, specification, viewId);

        updateAction(item, @event);

        item.Version++;

        TrackChanges(isNewItem, item, source);

        return item;
    }

    /// <summary>
    /// Same sequence as the two-argument core, forwarding one extra parameter to the action; the
    /// four- and five-argument cores below differ only in how many parameters they forward.
    /// </summary>
    private T AddOrUpdate<TSpec, TEvent, TParam1>(Func<IViewRepository<T>, TSpec, T> itemLookup, Action<T, TEvent, TParam1> updateAction, TSpec specification, IMaterializedViewChangeSource source, TEvent @event, TParam1 param1, string viewId) where TEvent : IEvent
    {
        (T item, bool isNewItem) = GetOrCreateView(itemLookup, specification, viewId);

        updateAction(item, @event, param1);

        item.Version++;

        TrackChanges(isNewItem, item, source);

        return item;
    }

    private T AddOrUpdate<TSpec, TEvent, TParam1, TParam2>(Func<IViewRepository<T>, TSpec, T> itemLookup, Action<T, TEvent, TParam1, TParam2> updateAction, TSpec specification, IMaterializedViewChangeSource source, TEvent @event, TParam1 param1, TParam2 param2, string viewId) where TEvent : IEvent
    {
        (T item, bool isNewItem) = GetOrCreateView(itemLookup, specification, viewId);

        updateAction(item, @event, param1, param2);

        item.Version++;

        TrackChanges(isNewItem, item, source);

        return item;
    }

    private T AddOrUpdate<TSpec, TEvent, TParam1, TParam2, TParam3>(Func<IViewRepository<T>, TSpec, T> itemLookup, Action<T, TEvent, TParam1, TParam2, TParam3> updateAction, TSpec specification, IMaterializedViewChangeSource source, TEvent @event, TParam1 param1, TParam2 param2, TParam3 param3, string viewId) where TEvent : IEvent
    {
        (T item, bool isNewItem) = GetOrCreateView(itemLookup, specification, viewId);

        updateAction(item, @event, param1, param2, param3);

        item.Version++;

        TrackChanges(isNewItem, item, source);

        return item;
    }

    /// <summary>
    /// Returns the lookup result when it is non-null; otherwise asks the repository for a view
    /// under viewId and flags it as new so TrackChanges picks Add instead of Update.
    /// </summary>
    private (T item, bool isNewItem) GetOrCreateView<TSpec>(Func<IViewRepository<T>, TSpec, T> itemLookup, TSpec specification, string viewId)
    {
        T item = itemLookup(_repository, specification);

        bool isNewItem = false;

        if (item == null)
        {
            item = _repository.CreateOrRestore(viewId);
            isNewItem = true;
        }

        return (item, isNewItem);
    }

    /// <summary>
    /// New views go through Add and existing ones through Update; either way the tracker records a
    /// change, not a deletion.
    /// </summary>
    private void TrackChanges(bool isNewItem, T item, IMaterializedViewChangeSource source)
    {
        if (isNewItem)
            _repository.Add(item);
        else
            _repository.Update(item);

        _materializedViewChangesTracker.MarkChanged(item, source);
    }
    #endregion

    #region Add
    /// <summary>
    /// Builds the view with new T() rather than through the repository, so no lookup happens and no
    /// existing view is consulted.
    /// </summary>
    public void Add(Action<T> updateAction, IEvent @event)
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(@event);
        Add(updateAction, source);
    }

    /// <summary>
    /// Order here is action, MarkAsInitialized, Version increment, Add, MarkChanged: the view is
    /// marked initialized before it is added, whereas Initialize marks it after the write.
    /// </summary>
    public void Add(Action<T> updateAction, IMaterializedViewChangeSource source)
    {
        T newView = new T();

        updateAction(newView);

        _repository.MarkAsInitialized(newView);

        newView.Version++;

        _repository.Add(newView);

        _materializedViewChangesTracker.MarkChanged(newView, source);
    }

    /// <summary>
    /// Same sequence as Add, but the action also receives the event, from which the change source
    /// is built.
    /// </summary>
    public void Insert<TEvent>(Action<T, TEvent> updateAction, TEvent @event) where TEvent : IEvent
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(@event);

        T newView = new T();
        updateAction(newView, @event);

        _repository.MarkAsInitialized(newView);

        newView.Version++;

        _repository.Add(newView);

        _materializedViewChangesTracker.MarkChanged(newView, source);
    }
    #endregion

    #region Remove
    /// <summary>
    /// Removes only the first matching view; when none matches, nothing is removed or reported.
    /// </summary>
    public void Remove(IViewSpecification<T> spec, IEvent storedEvent)
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(storedEvent);
        Remove(spec, source);
    }

    /// <summary>
    /// The tracker is told of the deletion using the same view instance that was just passed to
    /// Remove.
    /// </summary>
    public void Remove(IViewSpecification<T> specification, IMaterializedViewChangeSource source)
    {
        T view = _repository.GetFirstOrDefault(specification);
        if (view != null)
        {
            _repository.Remove(view);
            _materializedViewChangesTracker.MarkDeleted(view, source);
        }
    }

    public void Remove(IViewByIdSpecification<T> spec, IEvent storedEvent)
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(storedEvent);
        Remove(spec, source);
    }

    /// <summary>
    /// Id-based removal: at most one view, found by GetByViewId; a null result means nothing is
    /// removed or reported.
    /// </summary>
    public void Remove(IViewByIdSpecification<T> viewIdSpecification, IMaterializedViewChangeSource source)
    {
        T view = _repository.GetByViewId(viewIdSpecification);
        if (view != null)
        {
            _repository.Remove(view);
            _materializedViewChangesTracker.MarkDeleted(view, source);
        }
    }

    /// <summary>
    /// Removes every view matching the specification, reporting a deletion for each; the change
    /// source is built once and shared by all of them.
    /// </summary>
    public void RemoveAll(IViewSpecification<T> spec, IEvent storedEvent)
    {
        IMaterializedViewChangeSource source = _changeSourceFactory.CreateEventBasedChangeSource(storedEvent);
        RemoveAll(spec, source);
    }

    /// <summary>
    /// Each matching view is removed and reported one at a time while GetMatching is being
    /// enumerated.
    /// </summary>
    private void RemoveAll(IViewSpecification<T> specification, IMaterializedViewChangeSource source)
    {
        foreach (T view in _repository.GetMatching(specification))
        {
            _repository.Remove(view);
            _materializedViewChangesTracker.MarkDeleted(view, source);
        }
    }
    #endregion
}
