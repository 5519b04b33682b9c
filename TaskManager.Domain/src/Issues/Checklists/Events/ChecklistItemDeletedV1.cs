/*
 * Event recording the deletion of a checklist item by a user, together with the check state the
 * item had at that moment.
 */
namespace TaskManager.Domain.Issues.Checklists.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class ChecklistItemDeletedV1 : DomainEvent
  {
    protected ChecklistItemDeletedV1()
    {
    }

    public ChecklistItemDeletedV1(Id<ChecklistItem> id, Id<Issue> issueId, Id<User> userId, bool isDeleted, bool wasChecked)
    {
      this.Id = id;
      this.IssueId = issueId;
      this.IsDeleted = isDeleted;
      this.UserId = userId;
      this.WasChecked = wasChecked;
    }

    public Id<ChecklistItem> Id { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Always true when built by ChecklistItem.Delete.
    /// </summary>
    public bool IsDeleted { get; protected set; }

    /// <summary>
    /// Copied from the item's IsChecked at deletion time; deletion itself leaves IsChecked
    /// unchanged.
    /// </summary>
    public bool WasChecked { get; protected set; }

    public Id<User> UserId { get; protected set; }
  }
}
