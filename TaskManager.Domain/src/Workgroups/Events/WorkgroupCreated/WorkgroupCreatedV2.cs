/*
 * Obsolete creation payload that adds AvatarColor to the V1 fields. Like V1 it has only a
 * protected parameterless constructor and protected setters, so it cannot be built directly.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupCreated;

[Obsolete("Use WorkgroupCreatedV2 instead")]
public class WorkgroupCreatedV2 : DomainEvent, IInitializeStream
{
    // Для JSON-десериализации. Использовать через конструктор
    protected WorkgroupCreatedV2() { }
    
    public Id<Workgroup> Id { get; protected set; }
    public string Name { get; protected set; }
    public string AvatarColor { get; protected set; }
    public Id<User> CreatorId { get; protected set; }
}
