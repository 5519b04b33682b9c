/*
 * Activity for a help request, holding both requester and assignee, each serialized through
 * CollaboratorDataWithOnlyUserId.
 */
using Newtonsoft.Json;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class HelpRequestedActivity : IssueActivity
{
    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? Requester { get; set; }

    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? Assignee { get; set; }
}
