/*
 * Activity for a requester change, with the new requester serialized through
 * CollaboratorDataWithOnlyUserId.
 */
using Newtonsoft.Json;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class RequesterChangedActivity : IssueActivity
{
    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? NewRequester { get; set; }
}
