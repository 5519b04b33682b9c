/*
 * Wraps a CollaboratorData as a contact whose ContactType is always "collaborator".
 */
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Contacts
{
    public class CollaboratorContact : IContact
    {
        public string ContactType => "collaborator";
        public CollaboratorData Contact { get; set; }
    }
}
