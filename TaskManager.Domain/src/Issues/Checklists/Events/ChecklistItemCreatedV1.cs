/*
 * Event that creates a checklist item, holding every initial field the item's When handler copies
 * in: ids, title, sort order, check state and creator.
 */
namespace TaskManager.Domain.Issues.Checklists.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class ChecklistItemCreatedV1 : DomainEvent
  {
    protected ChecklistItemCreatedV1()
    {
    }

    /// <summary>
    /// When built by ChecklistItem.CreateFor, creatorId is the editor's id; there is no deleted
    /// flag, so new items start undeleted.
    /// </summary>
    public ChecklistItemCreatedV1(Id<ChecklistItem> id, Id<Issue> issueId, Id<User> creatorId, string title, int sortOrder, bool isChecked)
    {
      this.Id = id;
      this.IssueId = issueId;
      this.CreatorId = creatorId;
      this.Title = title;
      this.SortOrder = sortOrder;
      this.IsChecked = isChecked;
    }

    public Id<ChecklistItem> Id { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public string Title { get; protected set; }

    public bool IsChecked { get; protected set; }

    public int SortOrder { get; protected set; }

    public Id<User> CreatorId { get; protected set; }
  }
}
