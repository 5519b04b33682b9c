/*
 * Two older display-name events whose value-setting constructors are both marked obsolete.
 * CollaboratorDisplayNameChangedV3 carries display name, alias, short name, collaborator id and
 * user id, and can only be built through its public constructor, which also takes a source event.
 * CollaboratorOwnDisplayNameChangedV1 carries only display name, short name and collaborator id,
 * and has no source-event constructor.
 */
using System;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameChanged
{
    public class CollaboratorDisplayNameChangedV3 : DomainEvent
    {
        protected CollaboratorDisplayNameChangedV3()
        {
        }

        [Obsolete("Use CollaboratorDisplayNameAttachedV2 instead")]
        public CollaboratorDisplayNameChangedV3(
            Id<Collaborator> collaboratorId,
            Id<User> userId,
            string displayName,
            string alias,
            string shortName,
            IDomainEvent sourceEvent) : this(collaboratorId, userId, displayName, alias, shortName)
        {
            // Runs after the private constructor has stored all five values.
            this.CloneCommonProperties(sourceEvent);
        }


        /// <summary>
        /// Private, so each instance built by outside code also goes through CloneCommonProperties
        /// with a source event.
        /// </summary>
        private CollaboratorDisplayNameChangedV3(
            Id<Collaborator> collaboratorId,
            Id<User> userId,
            string displayName,
            string alias,
            string shortName)
        {
            this.DisplayName = displayName;
            this.CollaboratorId = collaboratorId;
            this.UserId = userId;
            this.ShortName = shortName;
            this.Alias = alias;
        }

        public string DisplayName { get; protected set; }
        public string Alias { get; protected set; }
        public string ShortName { get; protected set; }
        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> UserId { get; protected set; }
    }

    /// <summary>
    /// Has no user id or alias, and its constructor copies no shared properties from another event.
    /// </summary>
    public class CollaboratorOwnDisplayNameChangedV1 : DomainEvent
    {
        protected CollaboratorOwnDisplayNameChangedV1()
        {
        }

        [Obsolete("Use CollaboratorDisplayNameAttachedV2 instead")]
        public CollaboratorOwnDisplayNameChangedV1(
            Id<Collaborator> collaboratorId,
            string displayName,
            string shortName)
        {
            this.DisplayName = displayName;
            this.CollaboratorId = collaboratorId;
            this.ShortName = shortName;
        }

        public string DisplayName { get; protected set; }
        public string ShortName { get; protected set; }
        public Id<Collaborator> CollaboratorId { get; protected set; }
    }
}
