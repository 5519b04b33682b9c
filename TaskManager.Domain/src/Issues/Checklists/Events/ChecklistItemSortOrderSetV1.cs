/*
 * Event recording that a user moved a checklist item to a new sort position within its issue.
 */
namespace TaskManager.Domain.Issues.Checklists.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class ChecklistItemSortOrderSetV1 : DomainEvent
  {
    protected ChecklistItemSortOrderSetV1()
    {
    }

    public ChecklistItemSortOrderSetV1(Id<ChecklistItem> id, Id<Issue> issueId, Id<User> userId, int sortOrder)
    {
      this.Id = id;
      this.IssueId = issueId;
      this.SortOrder = sortOrder;
      this.UserId = userId;
    }

    public Id<ChecklistItem> Id { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Stored as given by the caller; ChecklistItem applies no range or uniqueness check before
    /// building the event.
    /// </summary>
    public int SortOrder { get; protected set; }

    public Id<User> UserId { get; protected set; }
  }
}
