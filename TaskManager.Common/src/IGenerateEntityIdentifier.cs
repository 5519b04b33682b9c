namespace TaskManager.Common;

/// <summary>
/// Marks a service that generates ids for one kind of entity.
/// </summary>
public interface IGenerateEntityIdentifier
{
}
