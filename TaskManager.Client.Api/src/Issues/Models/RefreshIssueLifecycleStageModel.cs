/*
 * Request body carrying the non-nullable time at which the lifecycle stage is refreshed.
 */
namespace TaskManager.Client.Api.Issues.Models;

public class RefreshIssueLifecycleStageModel
{
    public DateTime RefreshedAt { get; set; }
}
