/*
 * Records a collaborator alias change together with the user id.
 */
using System;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorAliasChanged
{
    public class CollaboratorAliasChangedV2: DomainEvent
    {
        protected CollaboratorAliasChangedV2()
        {
        }

        /// <summary>
        /// Private, so outside code can build this event only through the public constructor, which
        /// also requires a source event whose shared properties are copied in.
        /// </summary>
        private CollaboratorAliasChangedV2(Id<Collaborator> collaboratorId, Id<User> userId, string alias)
        {
            this.Alias = alias;
            this.CollaboratorId = collaboratorId;
            this.UserId = userId;
        }

        [Obsolete("Use CollaboratorDisplayNameAttachedV2 instead")]
        public CollaboratorAliasChangedV2(
            Id<Collaborator> collaboratorId,
            Id<User> userId,
            string alias,
            IDomainEvent @event) : this(collaboratorId, userId, alias)
        {
            // Runs after the private constructor has stored the alias and both ids.
            this.CloneCommonProperties(@event);
        }

        public string Alias { get; protected set; }
        public Id<Collaborator> CollaboratorId { get; protected set; }
        public Id<User> UserId { get; protected set; }
    }
}
