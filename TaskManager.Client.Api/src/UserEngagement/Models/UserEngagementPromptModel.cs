/*
 * Target for JSON patch documents toggling the engagement prompt; only Enabled is patched.
 */
namespace TaskManager.Client.Api.UserEngagement.Models;

public class UserEngagementPromptModel
{
    public bool Enabled { get; set; }
}
