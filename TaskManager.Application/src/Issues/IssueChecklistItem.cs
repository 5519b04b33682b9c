/*
 * Plain data holder for one checklist item of an issue: its id, title, checked flag and sort
 * position.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Checklists;

namespace TaskManager.Application.Issues;

public class IssueChecklistItem
{
    public Id<ChecklistItem> Id { get; set; }
    public string Title { get; set; }
    public bool IsChecked { get; set; }
    public int SortOrder { get; set; }
}
