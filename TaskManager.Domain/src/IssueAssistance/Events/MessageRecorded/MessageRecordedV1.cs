/*
 * Event recording one message appended to an assistant conversation, together with the zero-based
 * number the conversation assigned to it.
 */
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueAssistance.Events.MessageRecorded;

public class MessageRecordedV1 : DomainEvent
{
    public Common.Id<IssueAssistantConversation> ConversationId { get; protected set; }
    /// <summary>
    /// Equals the number of messages recorded before this one.
    /// </summary>
    public int MessageId { get; protected set; }
    public ConversationMessage Message { get; protected set; }

    public MessageRecordedV1(Common.Id<IssueAssistantConversation> id, int messageId, ConversationMessage message)
    {
        ConversationId = id;
        MessageId = messageId;
        Message = message;
    }

    protected MessageRecordedV1() { }
}
