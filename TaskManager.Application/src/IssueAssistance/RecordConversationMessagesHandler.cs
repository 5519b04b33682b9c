/*
 * Appends messages to the assistant conversation kept for one user and one issue. The repository
 * is first asked for the existing conversation. When it returns null, a new conversation is built
 * with an id generated from the same user and issue pair. Messages are recorded in the order the
 * collection yields them, and the conversation is then saved once.
 */
using TaskManager.Application.Issues;
using TaskManager.Domain.IssueAssistance;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueAssistance;

public class RecordConversationMessagesHandler : IHandleCommand<RecordConversationMessages>
{
    public RecordConversationMessagesHandler(
        IIssueAssistantConversationsRepository issueAssistantConversations,
        IGenerateIssueAssistantConversationId issueAssistantConversationIds)
    {
        _issueAssistantConversations = issueAssistantConversations;
        _issueAssistantConversationIds = issueAssistantConversationIds;
    }

    public void Handle(RecordConversationMessages command)
    {
        // An empty batch returns before any lookup, so it never creates a conversation.
        if (!command.Messages.Any())
            return;

        var conversation = _issueAssistantConversations.GetForIssue(command.UserId, command.IssueId)
            ?? new IssueAssistantConversation(_issueAssistantConversationIds.Generate(command.UserId, command.IssueId), command.IssueId, command.UserId);

        foreach (var message in command.Messages)
            conversation.RecordMessage(message);

        _issueAssistantConversations.Save(conversation, command);
    }

    private readonly IIssueAssistantConversationsRepository _issueAssistantConversations;
    private readonly IGenerateIssueAssistantConversationId _issueAssistantConversationIds;
}
