/*
 * Declares snapshot taking, either for a correlation token with its CommandsBatch, or directly for
 * a given set of event-based views.
 */
using System.Collections.Generic;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Views.Snapshots;

public interface ITakeMaterializedViewsSnapshots
{
    void TakeMaterializedViewsSnapshots(IStateChangeCorrelationToken correlationToken, CommandsBatch batch);
    void TakeMaterializedViewsSnapshots(IEnumerable<IEventsBasedView> views);
}
