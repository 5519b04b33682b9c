/*
 * Activity for a requester invitation, with the invited requester serialized through
 * CollaboratorDataWithOnlyUserId.
 */
using Newtonsoft.Json;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class RequesterInvitedActivity : IssueActivity
{
    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? NewRequester { get; set; }
}
