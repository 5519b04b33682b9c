/*
 * Ping activity whose Assignee has no property-level converter, unlike most activities here.
 */
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class PingedByYouActivity : IssueActivity
{
    public CollaboratorData? Assignee { get; set; }
}
