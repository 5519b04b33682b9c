/*
 * Marker activity for a resolved issue, carrying no fields beyond the base.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class IssueResolvedActivity : IssueActivity
{
}
