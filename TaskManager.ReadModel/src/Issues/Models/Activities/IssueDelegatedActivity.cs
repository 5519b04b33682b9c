/*
 * Activity for issue delegation, with the new assignee serialized through
 * CollaboratorDataWithOnlyUserId.
 */
using Newtonsoft.Json;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class IssueDelegatedActivity : IssueActivity
{
    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? Assignee { get; set; }
}
