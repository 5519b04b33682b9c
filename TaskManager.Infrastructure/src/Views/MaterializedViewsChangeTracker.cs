/*
 * Accumulates, per concrete view type, the views marked changed or deleted, the devices that made
 * those edits, and whether any edit was external. MarkChanged and MarkDeleted both feed a shared
 * helper that updates the device set and the external flag. GetChangesByViewType folds the four
 * dictionaries into one ViewsChanges per type. Nothing here clears the dictionaries, so every call
 * to GetChangesByViewType reports everything marked since construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Views;

public class MaterializedViewsChangeTracker : ITrackMaterializedViewChanges
{
    /// <summary>
    /// Keyed by view.GetType(), so a derived view type is grouped separately from its base type.
    /// Entries are appended without a duplicate check, so the same view can appear more than once.
    /// </summary>
    private readonly Dictionary<System.Type, List<IView>> _modifiedViewsByType;
    private readonly Dictionary<System.Type, List<IView>> _deletedViewsByType;
    /// <summary>
    /// Sticky flag: once a type's entry becomes true, it stays true for the tracker's lifetime.
    /// </summary>
    private readonly Dictionary<System.Type, bool> _hasExternalChangesByType;
    private readonly Dictionary<System.Type, HashSet<DeviceId>> _editorsDevicesByViewType;

    public MaterializedViewsChangeTracker()
    {
        _modifiedViewsByType = new Dictionary<System.Type, List<IView>>();
        _deletedViewsByType = new Dictionary<System.Type, List<IView>>();
        _hasExternalChangesByType = new Dictionary<System.Type, bool>();
        _editorsDevicesByViewType = new Dictionary<System.Type, HashSet<DeviceId>>();
    }

    public void MarkChanged(IView view, IMaterializedViewChangeSource source)
    {
        var viewType = view.GetType();

        if (!_modifiedViewsByType.TryGetValue(viewType, out var list))
        {
            list = new List<IView>();
            _modifiedViewsByType.Add(viewType, list);
        }

        list.Add(view);

        // A change after a delete revives the view. Only the first deleted entry with the same
        // ViewId is removed, so a view deleted twice keeps one deleted entry.
        if (_deletedViewsByType.TryGetValue(viewType, out var deletedList))
        {
            var item = deletedList.FirstOrDefault(x => x.ViewId == view.ViewId);
            if (item != null)
            {
                deletedList.Remove(item);
            }
        }

        UpdateExternalChangeStatus(source, viewType);
    }

    public void MarkDeleted(IView view, IMaterializedViewChangeSource source)
    {
        var viewType = view.GetType();

        if (!_deletedViewsByType.TryGetValue(viewType, out List<IView>? list))
        {
            list = [];
            _deletedViewsByType.Add(viewType, list);
        }

        // The view is not taken out of the modified list, so a change followed by a delete reports
        // it in both Changed and Deleted.
        list.Add(view);

        UpdateExternalChangeStatus(source, viewType);
    }

    private void UpdateExternalChangeStatus(IMaterializedViewChangeSource source, System.Type viewType)
    {
        if (!_hasExternalChangesByType.TryGetValue(viewType, out bool currentState))
        {
            currentState = false;
        }

        // Edits from DeviceId.Unknown update only the external flag and are not listed as editors.
        if (source.DeviceId != DeviceId.Unknown)
        {
            if (!_editorsDevicesByViewType.TryGetValue(viewType, out var editorsPerView))
            {
                editorsPerView = new HashSet<DeviceId>();
                _editorsDevicesByViewType.Add(viewType, editorsPerView);
            }

            if (!editorsPerView.Contains(source.DeviceId))
            {
                editorsPerView.Add(source.DeviceId);
            }
        }

        // Example: sources with IsExternalChange false, true, false leave the flag false, then
        // true, then still true because of this early return.
        if (currentState)
        {
            return;
        }

        _hasExternalChangesByType[viewType] = source.IsExternalChange;
    }

    public IReadOnlyDictionary<System.Type, ViewsChanges> GetChangesByViewType()
    {
        var result = new Dictionary<System.Type, ViewsChanges>();
        var types = _modifiedViewsByType.Keys.Union(_deletedViewsByType.Keys).Distinct().ToList();
        foreach (var type in types)
        {

            if (!_modifiedViewsByType.TryGetValue(type, out var changedList))
            {
                changedList = [];
            }

            if (!_deletedViewsByType.TryGetValue(type, out var deletedList))
            {
                deletedList = [];
            }

            if (!_hasExternalChangesByType.TryGetValue(type, out var isExternal))
            {
                isExternal = false;
            }

            if (!_editorsDevicesByViewType.TryGetValue(type, out var editorsDevicesPerViewType))
            {
                editorsDevicesPerViewType = [];
            }

            // The modified and deleted lists are handed over as the same list objects, while the
            // device set is copied into a new read-only list.
            result[type] = new ViewsChanges(changedList, deletedList, isExternal, new ReadOnlyCollection<DeviceId>(editorsDevicesPerViewType.ToList()));
        }

        return result;
    }
}
