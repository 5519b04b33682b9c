namespace TaskManager.Common;

/// <summary>
/// Marks a type whose instances are identified by an Id of that type.
/// </summary>
public interface IEntity
{
}
