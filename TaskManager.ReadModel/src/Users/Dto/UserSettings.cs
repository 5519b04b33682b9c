/*
 * Bundles a user's settings: client types grouped by device category, and whether engagement
 * prompts and AI issue emojis are enabled.
 */
using System.Collections.Generic;

namespace TaskManager.ReadModel.Users.Dto;

public class UserSettings
{
    public string UserId { get; set; }
    public IReadOnlyDictionary<string, List<string>> Devices { get; set; }
    public EngagementPromptSettings EngagementPrompt { get; set; }
    public AddAiIssueEmojisSettings AddAiIssueEmojis { get; set; }
    public class EngagementPromptSettings
    {
        public bool Enabled { get; set; }
    }

    public class AddAiIssueEmojisSettings
    {
        public bool Enabled { get; set; }
    }
}
