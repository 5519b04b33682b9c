using System.Collections.Generic;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

/// <summary>
/// Keep tracks of views changed by command
/// </summary>
public interface ITrackCommandViewsChanges
{
    /// <summary>
    /// Deleted views are reported apart from changed views.
    /// </summary>
    IEnumerable<IEventsBasedView> GetChangedViews();
    IEnumerable<IEventsBasedView> GetDeletedViews();
}
