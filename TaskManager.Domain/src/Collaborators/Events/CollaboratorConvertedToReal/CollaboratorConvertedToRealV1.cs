/*
 * Two versions of the event recording that a collaborator was converted to a real one. Each names
 * the converted collaborator and its original user, plus the real collaborator and the target
 * user. Both versions carry the same four ids. V2 adds a constructor that copies shared properties
 * from a source event, and only V1's constructor is marked obsolete.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorConvertedToReal
{
    public class CollaboratorConvertedToRealV1 : DomainEvent
    {
        protected CollaboratorConvertedToRealV1()
        {
        }

        [System.Obsolete("Use CollaboratorConvertedToRealV2 instead")]
        public CollaboratorConvertedToRealV1(Id<Collaborator> collaboratorId, Id<User> originalUserId, Id<Collaborator> realCollaboratorId, Id<User> targetUserId)
        {
            this.CollaboratorId = collaboratorId;
            this.OriginalUserId = originalUserId;
            this.RealCollaboratorId = realCollaboratorId;
            this.TargetUserId = targetUserId;
        }

        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> OriginalUserId { get; protected set; }
        public Id<Collaborator> RealCollaboratorId { get; protected set; }
        public Id<User> TargetUserId { get; protected set; }
    }

    /// <summary>
    /// Holds the same four ids as V1, and neither of its two constructors is marked obsolete.
    /// </summary>
    public class CollaboratorConvertedToRealV2 : DomainEvent
    {
        protected CollaboratorConvertedToRealV2()
        {
        }

        public CollaboratorConvertedToRealV2(Id<Collaborator> collaboratorId, Id<User> originalUserId, Id<Collaborator> realCollaboratorId, Id<User> targetUserId)
        {
            this.CollaboratorId = collaboratorId;
            this.OriginalUserId = originalUserId;
            this.RealCollaboratorId = realCollaboratorId;
            this.TargetUserId = targetUserId;
        }

        /// <summary>
        /// Sets the four ids through the plain constructor, then copies the shared DomainEvent
        /// properties from domainEvent.
        /// </summary>
        public CollaboratorConvertedToRealV2(Id<Collaborator> collaboratorId, Id<User> originalUserId, Id<Collaborator> realCollaboratorId, Id<User> targetUserId, IDomainEvent domainEvent) : this(collaboratorId, originalUserId, realCollaboratorId, targetUserId)
        {
            this.CloneCommonProperties(domainEvent);
        }

        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> OriginalUserId { get; protected set; }
        public Id<Collaborator> RealCollaboratorId { get; protected set; }
        public Id<User> TargetUserId { get; protected set; }
    }
}
