/*
 * Plain data holder for one checklist item of an issue, whose fields other than the ids may be
 * unset.
 */
namespace TaskManager.Infrastructure.DomainEventsObservers.ChecklistItems;

public class ChecklistItem
{
    public string Id { get; set; } = default!;
    public string IssueId { get; set; } = default!;
    public string? Title { get; set; }
    public int? SortOrder { get; set; }
    public bool? IsChecked { get; set; }
}
