/*
 * Command carrying a transcribed issue description with its confidence, for one issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssueDescriptionTranscription : Command
{
    public Id<Issue> Id { get; set; }
    public Id<User> EditorId { get; set; }
    public string? Text { get; set; }
    public double? Confidence { get; set; }
}
