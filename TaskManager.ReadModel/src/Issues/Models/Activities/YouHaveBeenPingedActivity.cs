/*
 * Ping activity whose Assignee has no property-level converter attached.
 */
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class YouHaveBeenPingedActivity : IssueActivity
{
    public CollaboratorData? Assignee { get; set; }
}
