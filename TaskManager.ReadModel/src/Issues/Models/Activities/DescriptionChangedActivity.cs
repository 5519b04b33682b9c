/*
 * Marker activity for a changed issue description, carrying no extra fields.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class DescriptionChangedActivity : IssueActivity
{
}
