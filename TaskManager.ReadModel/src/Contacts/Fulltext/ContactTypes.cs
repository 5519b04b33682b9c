/*
 * Names the two contact type strings: collaborator and workgroup.
 */
namespace TaskManager.ReadModel.Contacts.Fulltext;

public static class ContactTypes
{
    public const string Collaborator = "collaborator";
    public const string Workgroup = "workgroup";
}
