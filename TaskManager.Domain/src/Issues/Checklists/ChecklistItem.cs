/*
 * Event-sourced checklist entry of an issue: each public command checks its arguments, builds an
 * event and hands it to the base class's Apply, and the private When overloads, one per event
 * type, are the only places that copy event values into the properties. Replaying a stored stream
 * through the first constructor therefore rebuilds the same state. Creation is split off:
 * CreateFor returns the creation event rather than an entity, and its When handler fills in the
 * initial fields. The internal constructor instead sets every field directly from values, taking
 * only the version from an archive event.
 */
namespace TaskManager.Domain.Issues.Checklists
{
  using System.Collections.Generic;
  using TaskManager.Common;
  using TaskManager.Common.Exceptions;
  using TaskManager.Domain.Collaborators;
  using TaskManager.Domain.Cycles;
  using TaskManager.Domain.Issues.Checklists.Events;
  using TaskManager.Domain.Issues.Events.IssueArchived;
  using TaskManager.Domain.Users;
  using TaskManager.EventSourcing;
  using TaskManager.EventSourcing.Events;

  public class ChecklistItem : EventSourcedEntity<ChecklistItem>
  {
    /// <summary>
    /// Rebuilds the item from a stored event stream; streamVersion goes to the base together with
    /// the events.
    /// </summary>
    public ChecklistItem(IEnumerable<IEvent> domainEvents, int streamVersion)
        : base(domainEvents, streamVersion)
    {
    }

    /// <summary>
    /// Builds the item from explicit values instead of replaying events; only the archive event's
    /// Version is read, to set the base version, and its other contents are ignored here.
    /// </summary>
    internal ChecklistItem(Id<ChecklistItem> id, Id<Issue> issueId, Id<User> creatorId, string title, int sortOrder, bool isChecked, bool isDeleted, IssueArchivedV5 @event)
        : base(@event.Version)
    {
      this.Id = id;
      this.IssueId = issueId;
      this.CreatorId = creatorId;
      this.Title = title;
      this.SortOrder = sortOrder;
      this.IsChecked = isChecked;
      this.IsDeleted = isDeleted;
    }

    public override Id<ChecklistItem> Id { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public string Title { get; protected set; }

    public bool IsChecked { get; protected set; }

    public int SortOrder { get; protected set; }

    public Id<User> CreatorId { get; protected set; }

    public bool IsDeleted { get; protected set; }

    public static ChecklistItemCreatedV1 CreateFor(Issue issue, Id<User> editorUserId, Id<ChecklistItem> id, string title, int sortOrder, bool isChecked)
    {
      // Null checks only; unlike ChangeTitle, a blank title is not refused here.
      Assert.ArgumentNotNull<ArgumentRequired>(issue, nameof(issue));
      Assert.ArgumentNotNull<ArgumentRequired>(editorUserId, nameof(editorUserId));
      Assert.ArgumentNotNull<ArgumentRequired>(id, nameof(id));
      Assert.ArgumentNotNull<ArgumentRequired>(title, nameof(title));

      // Returns the event without applying it, so no entity changes; the issue contributes only
      // its Id, and editorUserId becomes the CreatorId.
      return new ChecklistItemCreatedV1(id, issue.Id, editorUserId, title, sortOrder, isChecked);
    }

    /// <summary>
    /// An archive event is not copied field by field but handed to RestoreStateFromEvents.
    /// </summary>
    private void When(IArchiveStream @event)
    {
      this.RestoreStateFromEvents(@event);
    }

    /// <summary>
    /// IsDeleted is not set here, so a freshly created item keeps its default of false.
    /// </summary>
    private void When(ChecklistItemCreatedV1 checklistItemCreated)
    {
      this.Id = checklistItemCreated.Id;
      this.IssueId = checklistItemCreated.IssueId;
      this.SortOrder = checklistItemCreated.SortOrder;
      this.Title = checklistItemCreated.Title;
      this.IsChecked = checklistItemCreated.IsChecked;
      this.CreatorId = checklistItemCreated.CreatorId;
    }

    /// <summary>
    /// Returns true only when a Checked event was applied; an already checked item yields false and
    /// emits nothing, so repeat calls add no events.
    /// </summary>
    public bool Check(Collaborator editor)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

      if (!this.IsChecked)
      {
        this.Apply(new ChecklistItemCheckedV1(this.Id, this.IssueId, editor.UserId, true));
        return true;
      }

      return false;
    }

    private void When(ChecklistItemCheckedV1 checklistItemChecked)
    {
      this.IsChecked = checklistItemChecked.IsChecked;
    }

    /// <summary>
    /// Unlike Check this returns nothing; an item that is already unchecked emits no event.
    /// </summary>
    public void Uncheck(Collaborator editor)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

      if (this.IsChecked)
      {
        this.Apply(new ChecklistItemUncheckedV1(this.Id, this.IssueId, editor.UserId, false));
      }
    }

    /// <summary>
    /// Overload driven by a cycle occurrence: no editor is involved, so the event is attributed to
    /// the item's CreatorId; the occurrence itself is only null-checked.
    /// </summary>
    public void Uncheck(CycleOccurence cycleOccurence)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(cycleOccurence, nameof(cycleOccurence));

      if (this.IsChecked)
      {
        this.Apply(new ChecklistItemUncheckedV1(this.Id, this.IssueId, this.CreatorId, false));
      }
    }

    private void When(ChecklistItemUncheckedV1 checklistItemUnchecked)
    {
      this.IsChecked = checklistItemUnchecked.IsChecked;
    }

    /// <summary>
    /// Always emits an event, even when sortOrder equals the current value, and makes no range
    /// check.
    /// </summary>
    public void SetSortOrder(Collaborator editor, int sortOrder)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

      this.Apply(new ChecklistItemSortOrderSetV1(this.Id, this.IssueId, editor.UserId, sortOrder));
    }

    private void When(ChecklistItemSortOrderSetV1 sortOrderSet)
    {
      this.SortOrder = sortOrderSet.SortOrder;
    }

    public void ChangeTitle(Collaborator editor, string title)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));
      // Null, empty and whitespace-only titles are all refused with ArgumentRequired before any
      // event is built.
      Assert.False<ArgumentRequired>(string.IsNullOrWhiteSpace(title), nameof(title));

      this.Apply(new ChecklistItemTitleChangedV1(this.Id, this.IssueId, editor.UserId, title));
    }

    private void When(ChecklistItemTitleChangedV1 titleChanged)
    {
      this.Title = titleChanged.Title;
    }

    /// <summary>
    /// Emits an event even if the item is already deleted; the current IsChecked is recorded as
    /// WasChecked in the event.
    /// </summary>
    public void Delete(Collaborator editor)
    {
      Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

      this.Apply(new ChecklistItemDeletedV1(this.Id, this.IssueId, editor.UserId, true, this.IsChecked));
    }

    /// <summary>
    /// Only IsDeleted changes; IsChecked, Title and the other fields keep their values after
    /// deletion.
    /// </summary>
    private void When(ChecklistItemDeletedV1 itemDeleted)
    {
      this.IsDeleted = itemDeleted.IsDeleted;
    }
  }
}
