/*
 * Marker activity, with no extra data, recording that the assignee accepted the issue.
 */
namespace TaskManager.ReadModel.Issues.Models.Activities;

public class AcceptedByAssigneeActivity : IssueActivity
{
}
