/*
 * Queue of archived-event removals, read with Peek and acknowledged through Dequeue; each item
 * names the owner, stream, archived version and archiving event.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Application.DomainArchiving
{
    public interface IArchivedEventsRemovalQueue
    {
        public class Item
        {
            public Id<User> OwnerUserId { get; set; }

            public string StreamId { get; set; }

            public int ArchivedVersion { get; set; }

            public long ArchivingEventId { get; set; }
        }

        Item Peek();

        void Dequeue(Item item);
    }
}
