/*
 * Older event recording a collaborator's new alias, carrying only the collaborator id and the
 * alias text; its only value-setting constructor is marked obsolete.
 */
using System;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorAliasChanged
{
    public class CollaboratorAliasChangedV1 : DomainEvent
    {
        protected CollaboratorAliasChangedV1()
        {
        }

        [Obsolete("Use CollaboratorDisplayNameAttachedV2 instead")]
        public CollaboratorAliasChangedV1(Id<Collaborator> collaboratorId, string alias)
        {
            this.Alias = alias;
            this.CollaboratorId = collaboratorId;
        }

        public string Alias { get; protected set; }
        public Id<Collaborator> CollaboratorId { get; protected set; }
    }
}
