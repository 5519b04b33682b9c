/*
 * Marker activity for a removed due date, carrying no extra fields.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class DueDateRemovedActivity : IssueActivity
{
}
