/*
 * Creation event for an assistant conversation, holding its id, the issue it belongs to and its
 * owning user. It is marked through IInitializeStream as the event that starts the stream.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueAssistance.Events;

public class IssueAssistantConversationCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<User> OwnerId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<IssueAssistantConversation> ConversationId { get; protected set; }

    public IssueAssistantConversationCreatedV1(Id<IssueAssistantConversation> conversationId, Id<Issue> issueId, Id<User> ownerUserId)
    {
        ConversationId = conversationId;
        IssueId = issueId;
        OwnerId = ownerUserId;
    }

    /// <summary>
    /// The parameterless constructor leaves all three ids at their defaults.
    /// </summary>
    protected IssueAssistantConversationCreatedV1()
    {
    }
}
