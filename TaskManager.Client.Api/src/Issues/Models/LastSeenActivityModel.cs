/*
 * Optional last-seen timestamp; null means no value was sent.
 */
namespace TaskManager.Client.Api.Issues.Models;

public class LastSeenActivityModel
{
    public DateTime? LastSeenAt { get; set; }
}
