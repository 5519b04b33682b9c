/*
 * Carries the changes recorded for one view type: changed and deleted views, whether any edit was
 * external, and the editing device ids. The generic form narrows an untyped instance to T with
 * OfType, copying into lists and dropping entries of other types. The external flag and the device
 * collection are taken over as is.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Views;

public class ViewsChanges
{
    public ViewsChanges(IEnumerable<IView> changed, IEnumerable<IView> deleted, bool hasExternalChanges, ReadOnlyCollection<DeviceId> editorsDeviceIds)
    {
        // The enumerables are stored as given, without copying.
        Changed = changed;
        Deleted = deleted;
        HasExternalChanges = hasExternalChanges;
        EditorsDeviceIds = editorsDeviceIds;
    }

    public IEnumerable<IView> Changed { get; }

    public IEnumerable<IView> Deleted { get; }

    public bool HasExternalChanges { get; }
    
    public IReadOnlyCollection<DeviceId> EditorsDeviceIds { get; }
}

public class ViewsChanges<T> where T : IView
{
    public ViewsChanges(ViewsChanges viewsChanges)
    {
        Changed = viewsChanges.Changed.OfType<T>().ToList();
        Deleted = viewsChanges.Deleted.OfType<T>().ToList();
        HasExternalChanges = viewsChanges.HasExternalChanges;
        EditorsDeviceIds = viewsChanges.EditorsDeviceIds;
    }

    public IEnumerable<T> Changed { get; }

    public IEnumerable<T> Deleted { get; }

    public bool HasExternalChanges { get; }
    
    public IReadOnlyCollection<DeviceId> EditorsDeviceIds { get; }
}
