using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Contacts
{
    /// <summary>
    /// Workgroup entry in a contact list; ContactType distinguishes it from collaborator entries.
    /// </summary>
    public class WorkgroupContact : IContact
    {
        public string ContactType => "workgroup";
        public WorkgroupData Contact { get; set; }
    }
}
