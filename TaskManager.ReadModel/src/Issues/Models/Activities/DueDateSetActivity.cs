/*
 * Activity storing a required new due date and an optional previous one.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class DueDateSetActivity : IssueActivity
{
    public DateTime DueDate { get; set; }
    public DateTime? OldDueDate { get; set; }
}
