/*
 * Every contact exposes its type as a read-only string.
 */
namespace TaskManager.ReadModel.Contacts;

public interface IContact
{
    string ContactType { get; }
}
