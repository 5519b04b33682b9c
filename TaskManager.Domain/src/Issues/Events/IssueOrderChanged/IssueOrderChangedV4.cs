/*
 * Records a user's new ordering of the issues in a named list, with an int per issue id. It
 * implements no interface beyond DomainEvent.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueOrderChanged;

public class IssueOrderChangedV4 : DomainEvent
{
  public Id<IssuesList> ListId { get; set; }
  public Id<Users.User> UserId { get; protected set; }
  public string Name { get; protected set; }
  /// <summary>
  /// The given dictionary reference is stored as it is. This property and ListId have public
  /// setters, unlike the others.
  /// </summary>
  public IReadOnlyDictionary<Id<Issue>, int> IssuesOrder { get; set; }

  protected IssueOrderChangedV4() { }

  public IssueOrderChangedV4(
    Id<IssuesList> listId,
    Id<Users.User> userId,
    string name,
    IReadOnlyDictionary<Id<Issue>, int> issuesOrder,
    IDomainEvent sourceEvent
  ) : this(listId, userId, name, issuesOrder)
  {
    CloneCommonProperties(sourceEvent);
    // Runs after CloneCommonProperties, so CorrelationId ends up equal to the source event's,
    // whatever the clone set.
    CorrelationId = sourceEvent.CorrelationId;
  }

  public IssueOrderChangedV4(
    Id<IssuesList> listId,
    Id<Users.User> userId,
    string name,
    IReadOnlyDictionary<Id<Issue>, int> issuesOrder
  )
  {
    ListId = listId;
    UserId = userId;
    Name = name;
    IssuesOrder = issuesOrder;
  }
}
