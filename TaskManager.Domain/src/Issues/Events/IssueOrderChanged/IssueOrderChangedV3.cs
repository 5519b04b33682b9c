/*
 * Event data tying a list ID and a user to a sequence of issue-to-order pairs. Because the pairs
 * are a plain sequence, they do not enforce unique issue IDs.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueOrderChanged;

public class IssueOrderChangedV3 : DomainEvent
{
    /// <summary>
    /// Unlike UserId and Name, this has a public setter, so any holder can replace it after
    /// construction.
    /// </summary>
    public Id<IssuesList> ListId { get; set; } = null!;
    
    public Id<User> UserId { get; protected set; } = null!;

    public string Name { get; protected set; } = null!;

    public IEnumerable<KeyValuePair<Id<Issue>, int>> IssuesOrder { get; set; } = null!;

    protected IssueOrderChangedV3() { }

}
