/*
 * Event for a change of a user's email address, recording the old and new address, whether the
 * user was virtual at the time, and which user made the edit.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Users.Events.EmailAddressChanged
{
    public class EmailAddressChangedV1 : DomainEvent
    {
        public Id<User> Id { get; protected set; }

        public Id<User> OwnerId { get; protected set; }

        public string OldEmailAddress { get; protected set; }

        public string NewEmailAddress { get; protected set; }

        public bool IsVirtual { get; protected set; }

        public Id<User> EditorUserId { get; protected set; }

        protected EmailAddressChangedV1() { }

        /// <summary>
        /// Old and new addresses may be null, since User removes an address by changing it to null;
        /// the editor id arrives as a string and is cast to Id&lt;User&gt;.
        /// </summary>
        public EmailAddressChangedV1(
            Id<User> id,
            Id<User> ownerId,
            string? oldEmailAddress,
            string? newEmailAddress,
            bool isVirtual,
            string editorUserId
        )
        {
            Id = id;
            OwnerId = ownerId;
            OldEmailAddress = oldEmailAddress;
            NewEmailAddress = newEmailAddress;
            IsVirtual = isVirtual;
            EditorUserId = (Id<User>)editorUserId;
        }
    }
}
