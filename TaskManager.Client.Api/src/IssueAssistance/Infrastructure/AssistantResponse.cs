/*
 * Wraps the assistant's reply; the controller returns only the inner Message.
 */
using TaskManager.ReadModel.IssueAssistance;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

public sealed class AssistantResponse
{
    public required Message Message { get; init; }
}
