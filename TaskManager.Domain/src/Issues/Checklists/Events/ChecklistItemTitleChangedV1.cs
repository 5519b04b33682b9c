/*
 * Event recording that a user renamed a checklist item, carrying the new title along with the
 * item, issue and user ids.
 */
namespace TaskManager.Domain.Issues.Checklists.Events
{
  using TaskManager.Common;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing.Events;

  public class ChecklistItemTitleChangedV1 : DomainEvent
  {
    protected ChecklistItemTitleChangedV1()
    {
    }

    public ChecklistItemTitleChangedV1(Id<ChecklistItem> id, Id<Issue> issueId, Id<User> userId, string title)
    {
      this.Id = id;
      this.IssueId = issueId;
      this.Title = title;
      this.UserId = userId;
    }

    public Id<ChecklistItem> Id { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// ChecklistItem.ChangeTitle refuses null, empty or whitespace titles before building this
    /// event.
    /// </summary>
    public string Title { get; protected set; }

    public Id<User> UserId { get; protected set; }
  }
}
