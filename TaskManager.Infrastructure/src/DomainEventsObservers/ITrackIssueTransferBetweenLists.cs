/*
 * Records issue ids removed from or added to named lists. Both records are then returned as
 * dictionaries that map a list name to its issue ids.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public interface ITrackIssueTransferBetweenLists
{
    void IssueRemovedFromList(string listName, Id<Issue> issueId);

    void IssueAddedToList(string attachedToList, Id<Issue> issueId);

    IDictionary<string, List<Id<Issue>>> GetIssuesRemovedFromLists();

    IDictionary<string, List<Id<Issue>>> GetIssuesAddedToLists();
}
