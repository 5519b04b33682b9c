/*
 * Request body naming the issue to move into another workgroup.
 */
using TaskManager.Common;

namespace TaskManager.Client.Api.Workgroups.Models;

public class MoveIssueToWorkgroupModel
{
    public Id<Domain.Issues.Issue> IssueId { get; set; }
}
