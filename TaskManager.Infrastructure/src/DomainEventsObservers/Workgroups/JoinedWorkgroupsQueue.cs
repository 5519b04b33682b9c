/*
 * Collects workgroups, each with a code, and hands them all out in one batch.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Infrastructure.DomainEventsObservers.Workgroups;

public class JoinedWorkgroupsQueue
{
    private readonly Dictionary<Id<Workgroup>, string> _queue = new();

    public void Enqueue(Id<Workgroup> workgroupId, string code)
    {
        // Indexer assignment keeps one entry per workgroup; enqueueing the same workgroup again
        // replaces its code.
        _queue[workgroupId] = code;
    }
        
    public IReadOnlyCollection<KeyValuePair<Id<Workgroup>, string>> DequeueAll()
    {
        // Copies to an array before Clear so the returned pairs are not lost when the queue is
        // emptied.
        var result = _queue.ToArray();
        _queue.Clear();
        return result;
    }
}
