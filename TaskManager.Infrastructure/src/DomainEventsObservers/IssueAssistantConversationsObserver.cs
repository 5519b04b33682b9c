/*
 * Turns each recorded issue-assistant message into its own IssueAssistantConversationMessagesView
 * row through Insert. The row id joins the conversation id and the message id. The domain message
 * is converted into the read-model Message shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.IssueAssistance;
using MessageType = TaskManager.Domain.IssueAssistance.MessageType;
using TaskManager.Domain.IssueAssistance.Events.MessageRecorded;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.IssueAssistance;
using ResponseOption = TaskManager.ReadModel.IssueAssistance.ResponseOption;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueAssistantConversationsObserver : UserDomainEventsObserver<IssueAssistantConversationsObserver>
{
    private readonly MaterializedViewProjectionWriter<IssueAssistantConversationMessagesView> _writer;

    public IssueAssistantConversationsObserver(
        UserProfile userProfile,
        MaterializedViewProjectionWriter<IssueAssistantConversationMessagesView> writer) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(MessageRecordedV1 messageRecorded)
    {
        _writer.Insert((view, a) =>
        {
            view.ViewId = BuildViewId(a.ConversationId, a.MessageId).Value;
            view.ConversationId = a.ConversationId.Value;
            view.MessageId = a.MessageId;
            view.Message = Map(a.Message);
        }, messageRecorded);
    }

    /// <summary>
    /// Joins the two ids with a colon. For example, conversation value "abc" with message 3 gives
    /// "abc:3". Rows stay distinct only while message ids are unique within a conversation.
    /// </summary>
    private static ViewId BuildViewId(Id<IssueAssistantConversation> conversationId, int messageId)
    {
        return new ViewId($"{conversationId.Value}:{messageId}");
    }

    /// <summary>
    /// User text keeps its text and time. A response proposal reads its options from the Data
    /// dictionary under "options" and copies each domain option field by field into a read-model
    /// option. A null options array yields null through the ?. operator. Data that is not a
    /// Dictionary&lt;string, object&gt;, a missing key, or a value of another type throws a cast or
    /// key exception. Any other message type throws InvalidOperationException.
    /// </summary>
    private static Message Map(ConversationMessage conversationMessage)
    {
        return conversationMessage.Type switch
        {
            MessageType.UserText => Message.UserText(conversationMessage.Text, conversationMessage.Time),
            MessageType.ResponseProposal =>
                Message.ResponseProposal(conversationMessage.Text,
                    ((TaskManager.Domain.IssueAssistance.ResponseOption[])((Dictionary<string, object>)conversationMessage.Data)["options"])
                        ?.Select(x => new ResponseOption
                        {
                            Response = x.Response,
                            InputRequired = x.InputRequired,
                            InputLabel = x.InputLabel
                        }).ToArray(), conversationMessage.Time),
            _ => throw new InvalidOperationException("Unknown message type")
        };
    }
}
