/*
 * Describes a document that carries both an id and a type string.
 */
namespace TaskManager.ReadModel.Contacts.Fulltext;

public interface IDocumentIdWithType
{
    string Id { get; set; }
    string Type { get; set; }
}
