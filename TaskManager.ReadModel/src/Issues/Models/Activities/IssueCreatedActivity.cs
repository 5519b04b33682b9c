/*
 * Marker activity for issue creation, carrying no fields beyond the base.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class IssueCreatedActivity : IssueActivity
{
}
