/*
 * Event recording that a user checked a checklist item, carrying the item, issue and user ids and
 * the resulting check state.
 */
namespace TaskManager.Domain.Issues.Checklists.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class ChecklistItemCheckedV1 : DomainEvent
  {
    /// <summary>
    /// Protected parameterless constructor leaves every property at its default.
    /// </summary>
    protected ChecklistItemCheckedV1()
    {
    }

    public ChecklistItemCheckedV1(Id<ChecklistItem> id, Id<Issue> issueId, Id<User> userId, bool isChecked)
    {
      this.Id = id;
      this.IssueId = issueId;
      this.IsChecked = isChecked;
      this.UserId = userId;
    }

    public Id<ChecklistItem> Id { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Always true when built by ChecklistItem.Check.
    /// </summary>
    public bool IsChecked { get; protected set; }

    public Id<User> UserId { get; protected set; }
  }
}
