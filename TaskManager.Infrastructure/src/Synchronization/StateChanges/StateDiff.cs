/*
 * Holds the last change id together with the views that changed.
 */
using System.Collections.Generic;

using TaskManager.Infrastructure.Synchronization.StateChanges.Model;

namespace TaskManager.Infrastructure.Synchronization.StateChanges;

public class StateDiff
{
    public string LastChangeId { get; set; }

    public IReadOnlyCollection<ChangedView> ChangedViews { get; set; }
}
