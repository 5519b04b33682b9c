/*
 * Activity for a title change, storing both the old and new title.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class TitleChangedActivity : IssueActivity
{
    public string? OldTitle { get; set; }
    public string? Title { get; set; }
}
