/*
 * Supplies query text, as a string, for enabled user engagement prompts.
 */
namespace TaskManager.ReadModel.UserEngagement;

public interface IBuildEnabledUserEngagementPromptsQueryText
{
    string GetQueryText();
}
