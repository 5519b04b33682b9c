/*
 * Activity for a checked checklist item, storing the subtask title.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class ChecklistItemCheckedActivity : IssueActivity
{
    public string? SubtaskTitle { get; set; }
}
