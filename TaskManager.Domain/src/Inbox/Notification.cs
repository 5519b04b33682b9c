/*
 * Event-sourced notification entity with only an Id and a public parameterless constructor.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Inbox;

public class Notification : EventSourcedEntity<Notification>
{
    public override Id<Notification> Id { get; protected set; }

    public Notification() { }
}
