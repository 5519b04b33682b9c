/*
 * Records, per list name, which issue ids were removed from that list and which were added to it,
 * keeping the two sides exclusive so that only the net move is kept. Adding an issue to a list
 * cancels an earlier removal of it from the same list, and removing it cancels an earlier
 * addition. Each list name maps to its own HashSet, guarded by locking that set. The getters
 * return copies taken under each set's lock.
 */
using System.Collections.Concurrent;
using TaskManager.Domain.Issues;
using Id = TaskManager.Common.Id<TaskManager.Domain.Issues.Issue>;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueListTransfersTracker : ITrackIssueTransferBetweenLists
{
    private readonly ConcurrentDictionary<string, HashSet<Id>> _issuesRemovedFromLists;
    private readonly ConcurrentDictionary<string, HashSet<Id>> _issuesAddedToLists;

    public IssueListTransfersTracker()
    {
        _issuesRemovedFromLists = new();
        _issuesAddedToLists = new();
    }

    public void IssueRemovedFromList(string listName, Id issueId)
    {
        // GetOrAdd hands every caller the one stored set, even when callers race. The inner
        // HashSet is not thread-safe, so it is locked while it is read or changed.
        var issueRemovedFromListSet = _issuesRemovedFromLists.GetOrAdd(listName, _ => new HashSet<Id>());
        
        lock (issueRemovedFromListSet)
        {
            issueRemovedFromListSet.Add(issueId);
        }

        // TryGetValue, not GetOrAdd, so no empty set is made for a list that never had additions.
        // Example: add issue A to "X", then remove it from "X": A ends up in the removed set for
        // "X", and the added set for "X" is empty.
        if (_issuesAddedToLists.TryGetValue(listName, out var issueAddedToListSet))
        {
            lock (issueAddedToListSet)
            {
                issueAddedToListSet.Remove(issueId);
            }
        }
    }

    public void IssueAddedToList(string listName, Id issueId)
    {
        var issueAddedToListSet = _issuesAddedToLists.GetOrAdd(listName, _ => new HashSet<Id>());

        lock (issueAddedToListSet)
        {
            issueAddedToListSet.Add(issueId);
        }
        
        if (_issuesRemovedFromLists.TryGetValue(listName, out var issueRemovedFromListSet))
        {
            lock (issueRemovedFromListSet)
            {
                issueRemovedFromListSet.Remove(issueId);
            }
        }
    }

    public IDictionary<string, List<Id>> GetIssuesRemovedFromLists() 
        => _issuesRemovedFromLists.ToDictionary(x => x.Key, x => { lock (x.Value) { return x.Value.ToList(); } });

    public IDictionary<string, List<Id>> GetIssuesAddedToLists() 
        => _issuesAddedToLists.ToDictionary(x => x.Key, x => { lock (x.Value) { return x.Value.ToList(); } });
}
