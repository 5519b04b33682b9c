/*
 * Obsolete payload for a workgroup's creation, holding its identifier, name and creator. It has no
 * public constructor, so instances come only from derived types or reflection.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupCreated;

[Obsolete("Use WorkgroupCreatedV3 instead")]
public class WorkgroupCreatedV1 : DomainEvent, IInitializeStream
{
    // Для JSON-десериализации. Использовать через конструктор
    protected WorkgroupCreatedV1() { }
    
    public Id<Workgroup> Id { get; protected set; }
    public string Name { get; protected set; }
    public Id<User> CreatorId { get; protected set; }
}
