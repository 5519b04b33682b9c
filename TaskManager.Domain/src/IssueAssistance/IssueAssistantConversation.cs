/*
 * Event-sourced aggregate storing the message history of an issue assistant conversation. The
 * constructor applies a creation event whose handler sets only Id, so the issue and owner live in
 * the event, not in fields. RecordMessage numbers each message by the count already recorded and
 * leaves every state change to the MessageRecordedV1 handler.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueAssistance.Events;
using TaskManager.Domain.IssueAssistance.Events.MessageRecorded;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssueAssistance;

public class IssueAssistantConversation : EventSourcedEntity<IssueAssistantConversation>, IAggregateRoot
{
    public override Id<IssueAssistantConversation> Id { get; protected set; }

    private int _messagesCount = 0;
    private readonly List<ConversationMessage> _messages = new List<ConversationMessage>();

    public IssueAssistantConversation(Id<IssueAssistantConversation> conversationId, Id<Issue> issueId, Id<User> ownerUserId)
    {
        Apply(new IssueAssistantConversationCreatedV1(conversationId, issueId, ownerUserId));
    }

    #region Constructor for reconstituting aggregate

    public IssueAssistantConversation(IEnumerable<IEvent> eventStream, int streamVersion) : base(eventStream, streamVersion)
    {
    }

    #endregion

    #region Applying events

    private void When(IssueAssistantConversationCreatedV1 @event)
    {
        Id = @event.ConversationId;
    }

    #endregion Applying events

    public void RecordMessage(ConversationMessage message)
    {
        // Taken before Apply, so the first message gets id 0 and the second 1, provided the
        // handler has run for each earlier message.
        var messageId = _messagesCount;
        Apply(new MessageRecordedV1(Id, messageId, message));
    }

    private void When(MessageRecordedV1 @event)
    {
        _messagesCount++;
        _messages.Add(@event.Message);
    }
}
