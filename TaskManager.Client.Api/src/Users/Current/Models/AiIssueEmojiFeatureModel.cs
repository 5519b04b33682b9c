/*
 * Patch target for the AI issue emoji setting; only Enabled is read after patching.
 */
namespace TaskManager.Client.Api.Users.Current.Models;

public class AiIssueEmojiFeatureModel
{
    public bool Enabled { get; set; }
}
