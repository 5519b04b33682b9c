/*
 * Activity for a removed attachment, keeping only its name.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class AttachmentRemovedActivity : IssueActivity
{
    public string? Name { get; set; }
}
