/*
 * Activity for a reverted delegation, with the assignee serialized through
 * CollaboratorDataWithOnlyUserId.
 */
using Newtonsoft.Json;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class IssueDelegationRevertedActivity : IssueActivity
{
    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? Assignee { get; set; }
}
