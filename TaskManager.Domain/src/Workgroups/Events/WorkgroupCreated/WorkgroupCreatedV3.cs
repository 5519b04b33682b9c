/*
 * Non-obsolete creation payload for a workgroup, with the same fields as V2 but with public
 * constructors. It keeps the IInitializeStream marker shared with V1 and V2.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupCreated;

public class WorkgroupCreatedV3 : DomainEvent, IInitializeStream
{
    // Для JSON-десериализации. Использовать через конструктор
    protected WorkgroupCreatedV3() { }

    public WorkgroupCreatedV3(Id<User> creatorUserId, Id<Workgroup> id, string name, string avatarColor)
    {
        CreatorId = creatorUserId;
        Id = id;
        Name = name;
        AvatarColor = avatarColor;
    }

    /// <summary>
    /// The chained constructor sets the payload first, so CloneCommonProperties runs with the
    /// source event only after every property here is assigned.
    /// </summary>
    public WorkgroupCreatedV3(Id<User> creatorUserId, Id<Workgroup> id, string name, string avatarColor, IDomainEvent sourceEvent)
        : this(creatorUserId, id, name, avatarColor)
    {
        CloneCommonProperties(sourceEvent);
    }

    public Id<Workgroup> Id { get; protected set; }
    public string Name { get; protected set; }
    public string AvatarColor { get; protected set; }
    public Id<User> CreatorId { get; protected set; }
}
