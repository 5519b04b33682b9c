/*
 * Six versions of the event recording that a collaborator was invited: three under the older
 * Assignee name and three under the Collaborator name. Every version names the collaborator, its
 * user, the inviting user and the email address, and AssigneeInvitedV3 and CollaboratorInvitedV3
 * also carry a language. Every obsolete marker in this file points to CollaboratorInvitedV3. That
 * is the only type with no obsolete marker on it or its constructors, and the only one that can
 * copy shared properties from a source event.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorInvited
{
    /// <summary>
    /// Holds the same four values as CollaboratorInvitedV1 under the older Assignee name; its only
    /// value-setting constructor is obsolete.
    /// </summary>
    public class AssigneeInvitedV1 : DomainEvent
    {
        protected AssigneeInvitedV1()
        {
        }

        [System.Obsolete("Use CollaboratorInvitedV3 instead")]
        public AssigneeInvitedV1(
            Id<Collaborator> collaboratorId,
            Id<User> collaboratorUserId,
            Id<User> invitingUserId,
            string emailAddress)
        {
            this.CollaboratorId = collaboratorId;
            this.CollaboratorUserId = collaboratorUserId;
            this.InvitingUserId = invitingUserId;
            this.EmailAddress = emailAddress;
        }

        /// <summary>
        /// Properties have protected setters, so after construction only derived types or
        /// reflection can change them.
        /// </summary>
        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> CollaboratorUserId { get; protected set; }
        public Id<User> InvitingUserId { get; protected set; }
        public string EmailAddress { get; protected set; }
    }

    /// <summary>
    /// Same shape as AssigneeInvitedV1; only the type name differs.
    /// </summary>
    public class AssigneeInvitedV2 : DomainEvent
    {
        protected AssigneeInvitedV2()
        {
        }

        [System.Obsolete("Use CollaboratorInvitedV3 instead")]
        public AssigneeInvitedV2(
            Id<Collaborator> collaboratorId,
            Id<User> collaboratorUserId,
            Id<User> invitingUserId,
            string emailAddress)
        {
            this.CollaboratorId = collaboratorId;
            this.CollaboratorUserId = collaboratorUserId;
            this.InvitingUserId = invitingUserId;
            this.EmailAddress = emailAddress;
        }

        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> CollaboratorUserId { get; protected set; }
        public Id<User> InvitingUserId { get; protected set; }
        public string EmailAddress { get; protected set; }
    }

    /// <summary>
    /// Adds Language to the AssigneeInvitedV2 values; here the obsolete marker sits on the class
    /// itself rather than on a constructor.
    /// </summary>
    [System.Obsolete("Use CollaboratorInvitedV3 instead")]
    public class AssigneeInvitedV3 : DomainEvent
    {
        protected AssigneeInvitedV3()
        {
        }

        public AssigneeInvitedV3(
            Id<Collaborator> collaboratorId,
            Id<User> collaboratorUserId,
            Id<User> invitingUserId,
            string emailAddress,
            string language)
        {
        }

        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> CollaboratorUserId { get; protected set; }
        public Id<User> InvitingUserId { get; protected set; }
        public string EmailAddress { get; protected set; }
        public string Language { get; protected set; }
    }

    /// <summary>
    /// Same four values as AssigneeInvitedV1, under the Collaborator name.
    /// </summary>
    public class CollaboratorInvitedV1 : DomainEvent
    {
        protected CollaboratorInvitedV1()
        {
        }

        [System.Obsolete("Use CollaboratorInvitedV3 instead")]
        public CollaboratorInvitedV1(
            Id<Collaborator> collaboratorId,
            Id<User> collaboratorUserId,
            Id<User> invitingUserId,
            string emailAddress)
        {
            this.CollaboratorId = collaboratorId;
            this.CollaboratorUserId = collaboratorUserId;
            this.InvitingUserId = invitingUserId;
            this.EmailAddress = emailAddress;
        }

        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> CollaboratorUserId { get; protected set; }
        public Id<User> InvitingUserId { get; protected set; }
        public string EmailAddress { get; protected set; }
    }

    /// <summary>
    /// Same shape as CollaboratorInvitedV1; only the type name differs.
    /// </summary>
    public class CollaboratorInvitedV2 : DomainEvent
    {
        protected CollaboratorInvitedV2()
        {
        }

        [System.Obsolete("Use CollaboratorInvitedV3 instead")]
        public CollaboratorInvitedV2(
            Id<Collaborator> collaboratorId,
            Id<User> collaboratorUserId,
            Id<User> invitingUserId,
            string emailAddress)
        {
            this.CollaboratorId = collaboratorId;
            this.CollaboratorUserId = collaboratorUserId;
            this.InvitingUserId = invitingUserId;
            this.EmailAddress = emailAddress;
        }

        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> CollaboratorUserId { get; protected set; }
        public Id<User> InvitingUserId { get; protected set; }
        public string EmailAddress { get; protected set; }
    }

    /// <summary>
    /// Adds Language to the V2 values and has constructors that are not marked obsolete.
    /// </summary>
    public class CollaboratorInvitedV3 : DomainEvent
    {
        protected CollaboratorInvitedV3()
        {
        }

        /// <summary>
        /// Stores each value as given; the language string is not checked here.
        /// </summary>
        public CollaboratorInvitedV3(
            Id<Collaborator> collaboratorId,
            Id<User> collaboratorUserId,
            Id<User> invitingUserId,
            string emailAddress,
            string language)
        {
            this.CollaboratorId = collaboratorId;
            this.CollaboratorUserId = collaboratorUserId;
            this.InvitingUserId = invitingUserId;
            this.EmailAddress = emailAddress;
            this.Language = language;
        }

        /// <summary>
        /// Sets the five values through the constructor above, then copies the shared DomainEvent
        /// properties from domainEvent.
        /// </summary>
        public CollaboratorInvitedV3(
            Id<Collaborator> collaboratorId,
            Id<User> collaboratorUserId,
            Id<User> invitingUserId,
            string emailAddress,
            string language,
            IDomainEvent domainEvent) : this(collaboratorId, collaboratorUserId, invitingUserId, emailAddress, language)
        {
            this.CloneCommonProperties(domainEvent);
        }

        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> CollaboratorUserId { get; protected set; }
        public Id<User> InvitingUserId { get; protected set; }
        public string EmailAddress { get; protected set; }
        /// <summary>
        /// CollaboratorInvitedV1 and V2 have no counterpart to this value.
        /// </summary>
        public string Language { get; protected set; }
    }
}
