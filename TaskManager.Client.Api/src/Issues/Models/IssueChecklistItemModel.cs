/*
 * Shape of one checklist item: id, title, checked flag and integer sort order. Two wrappers follow
 * it, one with a nullable read-only collection and one whose Items property starts null despite
 * its non-nullable type.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Checklists;

namespace TaskManager.Client.Api.Issues.Models;

public class IssueChecklistItemModel
{
    public Id<ChecklistItem> Id { get; set; }
    public string? Title { get; set; }
    public bool IsChecked { get; set; }
    public int SortOrder { get; set; }
}

public class IssueChecklistItemsModel
{
    public IReadOnlyCollection<IssueChecklistItemModel>? Items { get; set; }
}

public class IssueChecklistModel
{
    public IEnumerable<IssueChecklistItemModel> Items { get; set; } = null!;
}
