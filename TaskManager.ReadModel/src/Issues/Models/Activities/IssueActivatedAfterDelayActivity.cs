/*
 * Marker activity for an issue activated after a delay, with no extra data.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class IssueActivatedAfterDelayActivity : IssueActivity
{
}
