/*
 * Request body with the non-nullable date the issue is delayed until.
 */
namespace TaskManager.Client.Api.Issues.Models;

public class SetIssueDelayModel
{
    public DateTime DelayDate { get; set; }
}
