/*
 * Activity for a public ping, with the pinged collaborator serialized through
 * CollaboratorDataWithOnlyUserId.
 */
using Newtonsoft.Json;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Issues.Models.Activities;

public class UserPingedPubliclyActivity : IssueActivity
{
    [JsonConverter(typeof(CollaboratorDataWithOnlyUserId))]
    public CollaboratorData? PingedCollaborator { get; set; }
}
