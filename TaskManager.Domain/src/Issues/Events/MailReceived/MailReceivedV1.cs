/*
 * Domain event with no payload of its own beyond what DomainEvent provides.
 */
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.MailReceived;

public class MailReceivedV1 : DomainEvent
{
    public MailReceivedV1()
    {
    }
}
